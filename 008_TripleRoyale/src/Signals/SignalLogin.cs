/*
 * Signal payload for a successful login. LoginManager fires it with no arguments, so loginType is
 * null and isFreshInstall is false.
 */
namespace Signals
{
    public class SignalLogin
    {
        // When login is successful
        public struct LoginSuccess
        {
            public readonly string loginType;
            public readonly bool isFreshInstall;

            public LoginSuccess(string loginType = null, bool isFreshInstall = false)
            {
                this.loginType = loginType;
                this.isFreshInstall = isFreshInstall;
            }
        }
    }
}
