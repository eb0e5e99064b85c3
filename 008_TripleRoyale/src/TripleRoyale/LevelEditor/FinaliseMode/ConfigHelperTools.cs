/*
 * Builds the combined level-tuning files from the per-level JSON files under
 * Assets/LocalConfigurations. Normal levels are grouped into sets of 50 per content id,
 * daily-challenge levels into weeks of seven, and bonus levels into one list with their mapping.
 * Each public Group method runs `git status` once and passes that text to a Combine helper. The
 * helper reads the levels in order and flags the group as changed when any of its level paths
 * appears in that text. SaveJson writes the result, encrypted by default. ReadJson returns an
 * empty string for a missing file, and that empty string is what ends every scan.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Data.ConfigData.NormalChallengeConfigData;
using Newtonsoft.Json;
using System;
using System.Linq;
using Data.ConfigData.UtilityClasses;
using Data.ConfigData.BonusLevelsConfigData;
using Data.ConfigData.DailyChallengeConfigData;
using Utils.GitCommand;

namespace TripleRoyale.LevelEditor.FinaliseMode
{
    public class ConfigHelperTools
    {
        private const string CONFIGURATION_FILES_PATH = "Assets/LocalConfigurations/";

        /// <summary>
        /// {0} is the content id; within this class only LoadChapterInfoData fills it.
        /// </summary>
        public const string CHAPTER_CONFIG_PATH = "Assets/LocalConfigurations/ChapterDesignData/AllChaptersConfigData_v{0}.json";

        private const string WEEK_CONFIG_PATH =
            "Assets/LocalConfigurations/DailyChallengeDesignData/AllDailyChallengeConfigData.json";

        /// <summary>
        /// {0} is the content id and {1} the 1-based set index, so levels 51–100 of content id 0
        /// are written to ContentId0Set2ConfigData.json.
        /// </summary>
        private const string CHAPTER_WISE_LEVEL_TUNINGS_PATH =
            "Assets/LocalConfigurations/TileLevelDesignData/ContentId{0}/ContentId{0}Set{1}ConfigData.json";

        private const string WEEK_WISE_LEVEL_TUNINGS_PATH =
            "Assets/LocalConfigurations/DailyChallengeWeekWiseDesignData/Week{0}ConfigData.json";

        /// <summary>
        /// {0} is the content id and {1} the level number; CombineJsonData reads one file per level
        /// from here.
        /// </summary>
        public const string LEVEL_TUNINGS_PATH =
            "Assets/LocalConfigurations/LevelDesignData/ContentId{0}/Level{1}ConfigData.json";

        /// <summary>
        /// {0} is the week number and {1} the day, 1 to 7.
        /// </summary>
        private const string DAILY_CHALLENGE_LEVEL_TUNINGS_PATH =
            "Assets/LocalConfigurations/DailyChallengeLevelDesignData/Week{0}/Level{1}ConfigData.json";

        private const string BONUS_LEVEL_GROUP_TUNINGS_PATH =
            "Assets/LocalConfigurations/BonusLevelGroupData/BonusLevelCompleteConfigData.json";

        private const string BONUS_LEVEL_MAPPING_PATH = 
            "Assets/LocalConfigurations/BonusLevelGroupData/BonusLevelToNormalLevelMapping.json";

        /// <summary>
        /// Bonus level files are numbered from 1 and are read until the first missing number.
        /// </summary>
        private const string BONUS_LEVEL_TUNINGS_PATH =
            "Assets/LocalConfigurations/BonusLevelDesignData/Level{0}ConfigData.json";

        public static void GroupLevelTuningChapterWise()
        {
            // The raw status text is only searched by substring, so a level counts as changed only
            // if its path appears there exactly as formatted by these constants.
            var changedFiles = GitCommandExecutor.RunGitCommand(" status");

            // Content ids 0, 1 and 2 are processed; the loop index is used directly as the content
            // id.
            const int versionNum = 3;
            for (int i = 0; i < versionNum; i++)
            {
                var canEncrypt = true;
                
                int startLevel = 1;
                int endLevel = 50;
                int index = 1;
                // Walks consecutive 50-level windows (1–50, 51–100, …) until a window yields no
                // level. Example: with levels 1–120 present, sets 1 and 2 hold 50 levels each, set
                // 3 holds 101–120 (the read stops at missing 121), and the window starting at 151
                // is empty and ends the loop; each short or empty window logs one error.
                while (true)
                {
                    Tuple<bool, SetWiseLevelData> tilesInfo = CombineJsonData(i, startLevel, endLevel, changedFiles);
                    if (tilesInfo.Item2.SetLevelsData.Count <= 0)
                    {
                        break;
                    }
                    
                    // Unchanged sets are not rewritten, but index and window still advance, so set
                    // numbers stay tied to their level ranges.
                    if (tilesInfo.Item1)
                        SaveJson(JsonConvert.SerializeObject(tilesInfo.Item2),
                            string.Format(CHAPTER_WISE_LEVEL_TUNINGS_PATH, i, index),
                            canEncrypt);
                    index++;
                    startLevel = startLevel + 50;
                    endLevel = endLevel + 50;
                }
            }
        }

        public static void GroupLevelTuningWeekWise()
        {
            var canEncrypt = true;
            var changedFiles = GitCommandExecutor.RunGitCommand(" status");

            AllDailyChallengeConfigData weekInfoData = LoadWeekInfoData();

            // Weeks are taken in the order of WeeksConfigData. The first week whose day 1 file is
            // missing stops the whole loop, so later weeks are skipped even if their files exist.
            foreach (var weekData in weekInfoData.WeeksConfigData)
            {
                Tuple<bool, WeekWiseDailyChallengeLevelData> tilesInfo = CombineJsonDataForDailyChallenge(weekData.WeekNumber, changedFiles);

                if (tilesInfo.Item2.WeeklyDailyChallengeData.Count <= 0)
                {
                    break;
                }

                if (tilesInfo.Item1)
                    SaveJson(JsonConvert.SerializeObject(tilesInfo.Item2),
                        string.Format(WEEK_WISE_LEVEL_TUNINGS_PATH, weekData.WeekNumber),
                        canEncrypt);
            }

        }

        public static void GroupLevelTuningBonusLevels()
        {
            var canEncrypt = true;
            var changedFiles = GitCommandExecutor.RunGitCommand(" status");

            Tuple<bool, AllLevelsConfigData> tilesInfo = CombineJsonDataForBonusLevels(changedFiles);

            // Nothing is written when no bonus level file was found.
            if (tilesInfo.Item1 && tilesInfo.Item2.BonusLevelConfigData.Count > 0)
            {
                SaveJson(JsonConvert.SerializeObject(tilesInfo.Item2), BONUS_LEVEL_GROUP_TUNINGS_PATH, canEncrypt);
            }
        }
        
        private static AllChaptersConfigData LoadChapterInfoData(int contentId)
        {
            // Lines are joined without separators before deserialising, as in ReadJson.
            string[] lines = File.ReadAllLines(string.Format(CHAPTER_CONFIG_PATH, contentId));

            var allChapterData =
                JsonConvert.DeserializeObject<AllChaptersConfigData>(string.Concat(lines));
            return allChapterData;
        }

        private static AllDailyChallengeConfigData LoadWeekInfoData()
        {
            // Unlike ReadJson, File.ReadAllLines throws here if the week list file is absent.
            string[] lines = File.ReadAllLines(WEEK_CONFIG_PATH);

            var allChapterData =
                JsonConvert.DeserializeObject<AllDailyChallengeConfigData>(string.Concat(lines));
            return allChapterData;
        }
        
        /// <summary>
        /// Gathers bonus levels 1, 2, 3, … while their files exist, then attaches the level mapping
        /// list. An existing but empty level file returns early, before the mapping is read.
        /// </summary>
        private static Tuple<bool, AllLevelsConfigData> CombineJsonDataForBonusLevels(string changedFiles)
        {
            AllLevelsConfigData combinedConfigData = new AllLevelsConfigData();
            bool isUpdate = true;
            int currentLevelNum = 1;

            while (File.Exists(string.Format(BONUS_LEVEL_TUNINGS_PATH, currentLevelNum)))
            {
                string levelTuningPath = string.Format(
                    BONUS_LEVEL_TUNINGS_PATH,
                    currentLevelNum
                );

                string jsonData = ReadJson(levelTuningPath);

                if (string.IsNullOrEmpty(jsonData))
                {
                    Debug.LogError($"Empty Level data found at level {currentLevelNum}, breaking here");
                    return new Tuple<bool, AllLevelsConfigData>(isUpdate, combinedConfigData);
                }

                if (changedFiles.Contains(levelTuningPath))
                {
                    isUpdate = true;
                }

                var levelData = JsonConvert.DeserializeObject<BonusLevelConfigData>(jsonData);

                combinedConfigData.BonusLevelConfigData.Add(levelData);

                currentLevelNum++;
            }
            
            var mappingLevelNum = JsonConvert.DeserializeObject<List<int>>(ReadJson(BONUS_LEVEL_MAPPING_PATH));
            
            combinedConfigData.LevelMapping = mappingLevelNum;

            return new Tuple<bool, AllLevelsConfigData>(isUpdate, combinedConfigData);
        }

        /// <summary>
        /// Collects the seven day files of one week in day order. A missing or empty day returns
        /// the days read so far, so a week missing day 4 yields days 1–3.
        /// </summary>
        private static Tuple<bool, WeekWiseDailyChallengeLevelData> CombineJsonDataForDailyChallenge(int weekNum, string changedFiles)
        {
            WeekWiseDailyChallengeLevelData combinedConfigData = new WeekWiseDailyChallengeLevelData();
            bool isUpdate = false;
            for (int currentLevelNum = 1; currentLevelNum <= 7; currentLevelNum++)
            {
                string levelTuningPath = string.Format(
                    DAILY_CHALLENGE_LEVEL_TUNINGS_PATH,
                    weekNum,
                    currentLevelNum
                );

                string jsonData = ReadJson(levelTuningPath);

                if (string.IsNullOrEmpty(jsonData))
                {
                    Debug.LogError($"Empty Level data found at level {currentLevelNum}, breaking here");
                    return new Tuple<bool, WeekWiseDailyChallengeLevelData>(isUpdate, combinedConfigData);
                }

                if (changedFiles.Contains(levelTuningPath))
                {
                    isUpdate = true;
                }

                var levelData = JsonConvert.DeserializeObject<DailyChallengeLevelConfigData>(jsonData);

                combinedConfigData.WeeklyDailyChallengeData.Add(levelData);
            }

            return new Tuple<bool, WeekWiseDailyChallengeLevelData>(isUpdate, combinedConfigData);
        }

        /// <summary>
        /// Collects levels startLevel..endLevel inclusive for one content id. Item1 turns true once
        /// any level path appears in changedFiles. A missing file ends the set early, keeping the
        /// levels already read.
        /// </summary>
        private static Tuple<bool, SetWiseLevelData> CombineJsonData(int contentId, int startLevel, int endLevel, string changedFiles)
        {
            SetWiseLevelData combinedConfigData = new SetWiseLevelData();
            bool isUpdate = false;
            for (int currentLevelNum = startLevel; currentLevelNum <= endLevel; currentLevelNum++)
            {
                string levelTuningPath = string.Format(
                    LEVEL_TUNINGS_PATH,
                    contentId,
                    currentLevelNum
                );

                string jsonData = ReadJson(levelTuningPath);

                if (string.IsNullOrEmpty(jsonData))
                {
                    Debug.LogError($"Empty Level data found at level {currentLevelNum}, breaking here");
                    return new Tuple<bool, SetWiseLevelData>(isUpdate, combinedConfigData);
                }

                if (changedFiles.Contains(levelTuningPath))
                {
                    isUpdate = true;
                }
                
                var levelData = JsonConvert.DeserializeObject<LevelConfigData>(jsonData);

                combinedConfigData.SetLevelsData.Add(levelData);
            }

            return new Tuple<bool, SetWiseLevelData>(isUpdate, combinedConfigData);
        }

        /// <summary>
        /// Returns the file's lines joined with no separator, so line breaks are dropped, or an
        /// empty string when the file is absent. Callers treat that empty string as end of data.
        /// </summary>
        public static string ReadJson(string fileName)
        {
            if (File.Exists(fileName) != true)
            {
                return string.Empty;
            }
            String[] strLines = File.ReadAllLines(fileName);
            var json = string.Concat(strLines);
            return json;
        }


        private static void SaveJson(string data, string completeCityLevelTuningPath, bool encrypt)
        {
            if (encrypt)
            {
                // A new key is generated for every file and given to both EncryptData and
                // EncodeData; the resulting bytes replace any existing file at the path.
                var key = EncryptionUtil.GenerateKey();
                var encryptedData = EncryptionUtil.EncryptData(data, key);
                var encodedData =
                    DataEncodingUtils.EncodeData(encryptedData, key);

                File.WriteAllBytes(completeCityLevelTuningPath,encodedData);
            }
            else
            {
                // Unencrypted output is the plain JSON text.
                File.WriteAllText(completeCityLevelTuningPath, data);
            }
        }
    }
}
