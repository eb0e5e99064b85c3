/*
 * Keeps a small static table of UI text keyed by id. A lookup returns the key itself when it is
 * missing, and the setter only overwrites keys that already exist, so no entries are added at
 * runtime.
 */
namespace Data
{
    using System.Collections.Generic;

    public class Strings
    {
        public static string GetStringConstant(string key)
        {
            if (!LOCALIZATION.ContainsKey(key)) return key;
            return LOCALIZATION[key];
        }

        public static void SetStringConstant(string key, string value){
            if(LOCALIZATION.ContainsKey(key)) 
            {
                LOCALIZATION[key] = value;
            }
        }

        /// <summary>
        /// Values containing {0}, {1} and {2} are format templates that callers fill in; the table
        /// is shared by all callers.
        /// </summary>
        private static Dictionary<string, string> LOCALIZATION = new Dictionary<string, string>{
            {"id_Privacy_Policy_Title", "Privacy Policy"},
            {"id_Data_Delete_Title", "Important"},
            {"id_Privacy_Policy_Desc", "To continue playing, we need\n you to accept our "},
            {"id_Privacy_Policy_Desc_Link", "<u><link=\"https://publisher.example/privacy\">Privacy Policy</link></u> & <u><link=\"https://publisher.example/terms-of-service\">Terms of Service</link></u>."},
            {"id_Data_Delete_Desc", "Your account is locked due to your account deletion request.\n You have {0} days {1} hours {2} mins to cancel the deletion request."},
            {"id_Privacy_Policy_Button", "YES, I ACCEPT"},
            {"id_Data_Delete_Button", "CANCEL ACCOUNT DELETION"},
        };
    }
}
