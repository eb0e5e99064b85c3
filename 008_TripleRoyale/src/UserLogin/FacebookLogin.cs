/*
 * Wraps the Facebook SDK for one persistent scene object: it initialises the SDK, runs a
 * read-permission login and, once logged in, copies the access token and Graph profile fields into
 * UserWrapper before raising a success or failure event on LoginManager. The login path is
 * LoginFb, then OnHandleFBResult, then PostLogin, then GetFacebookData, and each step starts from
 * the previous one's SDK callback. The profile picture comes first from the in-memory _selfImage
 * sprite, then from a base64 file on disk, and only then from the Graph API. A picture fetched
 * from the API is cached in memory and written back to that file.
 */
using System;
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine;
using Object = System.Object;

namespace UserLogin
{
    public class FacebookLogin : MonoBehaviour
    {
        /// <summary>
        /// File name handed to PSUtil for the base64 profile picture; LoadSelfFbProfilePicture
        /// reads it and SaveSelfImageToDisk writes it.
        /// </summary>
        private const string FILE_SELF_IMAGE = ".selfImage.dat";

        /// <summary>
        /// Set by the first instance to run Start; any later copy destroys its own GameObject, so
        /// this keeps pointing at the first one.
        /// </summary>
        public static FacebookLogin Instance;
        /// <summary>
        /// In-memory picture cache; once set, LoadSelfFbProfilePicture returns it without touching
        /// disk or network.
        /// </summary>
        private Sprite _selfImage;

        private void Start()
        {
            AssignInstance();
            // Runs even on a duplicate that AssignInstance just destroyed, because Unity's Destroy
            // only takes effect at the end of the frame.
            TryInitialiseFB();
        }
        
        private void AssignInstance()
        {
            if (Instance == null)
            {
                Instance = this;
                DontDestroyOnLoad(gameObject);
            }
            else
            {
                Destroy(gameObject);
            }
        }

        private void TryInitialiseFB()
        {
            if (!FB.IsInitialized)
            {
                // Init is asynchronous: InitCallback runs when it completes, and OnFBHideUnity
                // runs whenever Facebook UI covers or uncovers the game.
                FB.Init(InitCallback, OnFBHideUnity);
            }
            else
            {
                // The SDK is already initialised, so only the app activation is logged again.
                FB.ActivateApp();
            }
        }

        /// <summary>
        /// Freezes game time with timeScale 0 while Facebook UI hides Unity, and restores normal
        /// speed 1 once Unity is shown again.
        /// </summary>
        private void OnFBHideUnity(bool isunityshown)
        {
            if (!isunityshown)
            {
                Time.timeScale = 0;
            }
            else
            {
                Time.timeScale = 1;
            }
        }

        private void InitCallback()
        {
            if (FB.IsInitialized)
            {
                FB.ActivateApp();
                // A stored token lets a previous session be reused; without one, the SDK is asked
                // to refresh it. Neither branch raises a LoginManager event.
                if (AccessToken.CurrentAccessToken != null)
                {
                    Debug.Log("AutoLogin");
                }
                else
                {
                    FB.Mobile.RefreshCurrentAccessToken();
                }
            }
            else
            {
                Debug.Log("Failed to Initialize the Facebook SDK");
            }
        }

        public void LoginFb()
        {
            // Only read permissions are requested, matching the profile and email fields queried
            // later in PostLogin.
            var permission = new List<string>() { "public_profile", "email" };
            FB.LogInWithReadPermissions(permission, OnHandleFBResult);
        }

        private void OnHandleFBResult(ILoginResult result)
        {
            // Cancellation is checked first and is reported as a failure with whatever Error
            // holds. With no error, PostLogin runs only if the SDK reports a logged-in state;
            // otherwise the outcome is only logged and no event is raised.
            if(result.Cancelled)
            {
                Debug.Log("Login Failed Cancelled. ");
                LoginManager.RaiseFbLoginFailure(result.Error);
            }
            else if (result.Error == null)
            {
                if (FB.IsLoggedIn)
                {
                    Debug.Log("Login Successful");
                    PostLogin();
                }
                else
                    Debug.Log("Fb login failure token");
            }
            else
            {
                Debug.Log("Fb login failure else"+result.Error);
                LoginManager.RaiseFbLoginFailure(result.Error);
            }
        }

        private void PostLogin()
        {
            // The token's user id and string are stored before the profile request, so UserWrapper
            // holds them even if that request fails.
            var aToken = AccessToken.CurrentAccessToken;
            UserWrapper.Instance.UpdateUserInformationPostFbLogin(aToken.UserId, aToken.TokenString);
            // Requests the fields that GetFacebookData copies; token_for_business ends up in
            // userWrapper.Fbbid.
            FB.API("me?fields=name,email,gender,token_for_business", HttpMethod.GET, GetFacebookData);
        }
        
        /// <summary>
        /// Any path that misses the early return, including cancel and error, falls through to
        /// RaiseFbLoginFailure at the end.
        /// </summary>
        private void GetFacebookData(IGraphResult pResult)
        {
            if (pResult.Cancelled)
            {
                Debug.Log("User detail fetch cancelled");
            }
            else if (!string.IsNullOrEmpty(pResult.Error))
            {
                Debug.Log("User detail fetch failed" + pResult.Error);
            }
            else
            {
                Debug.Log("user details are  : " + pResult.RawResult);

                if (pResult.RawResult != null || pResult.RawResult != "")
                {
                    if (pResult.Error == null)
                    {
                        var facebookUserData = new JSONObject(pResult.RawResult);
                        var userWrapper = UserWrapper.Instance;
                        // Fields are copied one at a time. An exception stops further copying but
                        // is only logged, and login success is still raised below.
                        try
                        {
                            if (facebookUserData.HasField("id"))
                                userWrapper.FbId = facebookUserData.GetField("id").str;
                            // Unlike the other fields, name is read without a HasField check; if
                            // this throws, the fields already set are kept.
                            var name = facebookUserData.GetField("name").str;
                            userWrapper.Name = name;
                            if (facebookUserData.HasField("email"))
                                userWrapper.Email = facebookUserData.GetField("email").str;
                            if (facebookUserData.HasField("gender"))
                                userWrapper.Gender = facebookUserData.GetField("gender").str;
                            if (facebookUserData.HasField("token_for_business"))
                                userWrapper.Fbbid = facebookUserData.GetField("token_for_business").str;
                        }
                        catch (Exception e)
                        {
                            Debug.Log(e.Message);
                        }

                        LoginManager.RaiseFbLoginSuccess();
                        return;
                    }
                }
            }
            // Reached on cancel or on a non-empty error, and passes Error as it is.
            LoginManager.RaiseFbLoginFailure(pResult.Error);
        }

        public void LoadSelfFbProfilePicture(Action<Sprite> downloadSuccess, Action<string> downloadFailure)
        {
            if (_selfImage != null)
            {
                downloadSuccess?.Invoke(_selfImage);
                return;
            }
            
            // Second tier: the base64 string that SaveSelfImageToDisk wrote on an earlier fetch.
            var imageString = PSUtil.LoadTextFromFile(FILE_SELF_IMAGE);

            if (!string.IsNullOrEmpty(imageString))
            {
                byte[] bytes = Convert.FromBase64String(imageString);
                // The 256x256 size is a placeholder, because LoadImage resizes the texture to the
                // decoded image's dimensions.
                Texture2D texture = new Texture2D(256, 256, TextureFormat.ARGB32, false);
                texture.LoadImage(bytes);

                // The sprite spans the whole texture, with its pivot at the centre (0.5, 0.5).
                _selfImage = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height)
                    , new Vector2(0.5f, 0.5f));
             
                downloadSuccess?.Invoke(_selfImage);
                return;
            }
            
            // Third tier: fetches a 240x240 picture. On success the sprite is cached and the
            // callback fires before the texture is saved; on error only downloadFailure is called.
            FB.API("me/picture?type=large&height=240&width=240", HttpMethod.GET, (result) =>
            {
                if (string.IsNullOrEmpty(result.Error))
                {
                    _selfImage = Sprite.Create(result.Texture,
                        new Rect(0f, 0f, result.Texture.width, result.Texture.height),
                        new Vector2(0.5f, 0.5f));
                    
                    downloadSuccess?.Invoke(_selfImage);
                    SaveSelfImageToDisk(result.Texture);
                }
                else
                {
                    downloadFailure?.Invoke(result.Error);
                }
            });
        }
        
        /// <summary>
        /// Function to write the Image encoded into a base64 string data in the
        /// application's persistent data path
        /// </summary>
        /// <param name="texture2D"></param>
        private void SaveSelfImageToDisk(Texture2D texture2D)
        {
            // JPEG bytes are stored because LoadSelfFbProfilePicture decodes them back with
            // Texture2D.LoadImage on the next load.
            string imageString =  Convert.ToBase64String(texture2D.EncodeToJPG());
            PSUtil.WriteTextToFile(FILE_SELF_IMAGE, imageString);
        }
    }
}
