/*
 * Tests for reusable library parts, run against the simulated engine: object and component pools,
 * the audio facade over an addressable asset provider, the provider's preload bookkeeping and
 * failure handling, theme styling of themed UI components, and a one-shot UnityEvent listener.
 * Every test class derives from EngineTest. Tests that wait on loads, clips, fades or deferred
 * destruction drive frames through PlayerLoop (Step, RunFor, RunUntil) before asserting. Some
 * tests read private fields through GameplayScene.Field to check state the public API does not
 * expose.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Extensions.UnityEventExtensions;
using ObsaRio.AssetManagement;
using ObsaRio.AssetManagement.AddressableAssetManagement;
using ObsaRio.AudioManagement;
using ObsaRio.Pooling;
using ObsaRio.Pooling.PublicInterfaces;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.ResourceManagement.AsyncOperations;
using WELREREN;
using Xunit;

namespace TripleRoyale.Tests
{
    public class PoolingTests : EngineTest
    {
        public class PooledThing : IPoolable
        {
            /// <summary>
            /// Static counter shared by all instances, so each PooledThing, whether pooled or built
            /// directly, gets a distinct PoolId starting at 1.
            /// </summary>
            private static int _nextId;
            public int PoolId { get; } = ++_nextId;
            /// <summary>
            /// Counts of each lifecycle hook call, letting the tests see exactly when the pool
            /// creates, hands out and resets an object.
            /// </summary>
            public int Created, Initialized, Resets;
            public void OnCreate() => Created++;
            public void OnInitialize() => Initialized++;
            public void OnReset() => Resets++;
        }

        public class PooledView : MonoBehaviour, IMonoPoolable
        {
            /// <summary>
            /// Unity's instance id, distinct for each live component, serves as the pool identity.
            /// </summary>
            public int PoolId => GetInstanceID();
            public int Resets;
            public void OnCreate()
            {
            }

            public void OnInitialize()
            {
            }

            public void OnReset() => Resets++;
            public void SetParent(Transform target) => transform.SetParent(target);
        }

        [Fact]
        public void ObjectPoolHandsOutTakesBackAndReuses()
        {
            // With size 1 and the third argument true, the pool still hands out a second object
            // once the first is taken, so the two Gets give distinct instances.
            var pool = new GenericObjectPool<PooledThing>(null, 1, true);
            PooledThing first = pool.Get();
            PooledThing second = pool.Get();

            Assert.NotSame(first, second);
            Assert.Equal(1, first.Created);
            pool.Return(first);
            Assert.Equal(1, first.Resets);
            // The returned object comes back instead of a new one, and OnInitialize runs again, so
            // Initialized reaches 2 (first Get plus this one).
            Assert.Same(first, pool.Get());
            Assert.Equal(2, first.Initialized);
        }

        [Fact]
        public void FixedPoolRunsDryAndRefusesForeignObjects()
        {
            // Same size but the third argument false: after one Get the pool is empty and further
            // Gets give null instead of growing.
            var pool = new GenericObjectPool<PooledThing>(null, 1, false);
            PooledThing only = pool.Get();

            Assert.Null(pool.Get());
            var foreign = new PooledThing();
            // An object the pool never created is ignored on Return: it is not reset and does not
            // refill the empty pool, so the next Get is still null.
            pool.Return(foreign);
            Assert.Equal(0, foreign.Resets);
            Assert.Null(pool.Get());
            pool.Return(only);
            // Returning the same object twice resets it only once, so Resets stays 1.
            pool.Return(only);
            Assert.Equal(1, only.Resets);
        }

        [Fact]
        public void MonoPoolParksReturnedInstancesAndReusesThem()
        {
            var prefab = new GameObject("View");
            prefab.AddComponent<PooledView>();
            var pool = new GenericMonoPool<PooledView>(prefab, 1);

            PooledView view = pool.Get();
            Assert.True(view.gameObject.activeSelf);
            // Keeps the parent the pool placed the instance under, then detaches it, so the Return
            // below must restore the parent itself.
            Transform poolParent = view.transform.parent;
            view.transform.SetParent(null);

            pool.Return(view);
            // Return deactivates the instance, moves it back under the pool's parent and calls
            // OnReset.
            Assert.False(view.gameObject.activeSelf);
            Assert.Same(poolParent, view.transform.parent);
            Assert.Equal(1, view.Resets);
            Assert.Same(view, pool.Get());

            // Parked under a parent of the caller's, the pool destroys its own parent on Dispose
            // and leaves the caller's.
            var holder = new GameObject("Holder");
            pool.SetTransform(holder.transform);
            pool.Dispose();
            // Destroy takes effect at the end of a frame, so one Step is needed before Unity's
            // bool check on the destroyed parent turns false.
            PlayerLoop.Step();
            Assert.True(holder);
            Assert.False(poolParent);
        }
    }

    public class GamePoolTests : EngineTest
    {
        [Fact]
        public void TheGamesPoolsHandOutATileRightAfterTheyAreMade()
        {
            // The game is started before PoolManager is built; the test then asks for a tile and a
            // particle pool with no frames run in between.
            GameplayScene.Start();
            var pools = new Core.PoolManager();

            Assert.NotNull(pools.GetTileFromPool());
            Assert.NotNull(pools.GetTileTapParticleEffectPool());
        }
    }

    public class AudioTests : EngineTest
    {
        /// <summary>
        /// A provider over the addressable loader and downloader, as the game builds it.
        /// </summary>
        internal static AssetProvider NewProvider() => new AssetProvider(new AddressableAssetLoader(), new AddressableAssetDownloader());

        [Fact]
        public void FacadePlaysAClipOnItsMixerGroupAndPoolsThePlayerWhenItEnds()
        {
            var provider = NewProvider();
            // "Master" names the mixer the facade loads through the provider; Initialized is true
            // only when that mixer is found, as the missing-mixer test shows.
            var facade = new AudioPlayerFacade(provider, "Master");
            Assert.True(facade.Initialized);

            facade.PlayClip(provider.LoadAsset<AudioClip>("tile_tap"), AudioMixerType.SFX);
            // Single also asserts that the facade created exactly one AudioSource for the clip.
            AudioSource source = Object.FindObjectsOfType<AudioSource>().Single();
            Assert.True(source.isPlaying);
            Assert.Equal("SFX", source.outputAudioMixerGroup.name);
            // The player object is named after the clip with "Player" appended: "tile_tap" gives
            // "tile_tapPlayer".
            Assert.Equal("tile_tapPlayer", source.gameObject.name);

            // Runs frames for up to 5 simulated seconds until the clip ends and its player is
            // deactivated.
            Assert.True(PlayerLoop.RunUntil(() => !source.gameObject.activeSelf, 5f));
            // The clip is cleared when the player goes back to the pool.
            Assert.Null(source.clip);
            facade.PlayOneShot("tile_match");
            // Still exactly one AudioSource, and the same one: the next sound reuses the pooled
            // player instead of creating another.
            Assert.Same(source, Object.FindObjectsOfType<AudioSource>().Single());
        }

        [Fact]
        public void FacadeWithoutItsMixerStaysUninitialized()
        {
            var facade = new AudioPlayerFacade(NewProvider(), "NoSuchMixer");
            Assert.False(facade.Initialized);
            int calls = 0;
            // An uninitialized facade plays nothing and never calls the callback, so calls stays
            // 0.
            facade.PlayAudioFadeInOut(_ => calls++, "bg_music", AudioMixerType.Music, 1f);
            Assert.Equal(0, calls);
        }

        [Fact]
        public void FadeInRaisesTheVolumeOverTime()
        {
            var provider = NewProvider();
            var facade = new AudioPlayerFacade(provider, "Master");
            facade.PlayAudioFadeInOut(_ => { }, "bg_music", AudioMixerType.Music, 0.6f, true);
            AudioSource source = Object.FindObjectsOfType<AudioSource>().Single();
            Assert.Equal("Music", source.outputAudioMixerGroup.name);

            // After 0.25 s of a 0.6 s fade the volume is partway up (0.01 to 0.8). Another 0.6 s
            // passes the end of the fade, so the volume is near full and the music is still
            // playing.
            PlayerLoop.RunFor(0.25f);
            float early = source.volume;
            PlayerLoop.RunFor(0.6f);

            Assert.InRange(early, 0.01f, 0.8f);
            Assert.True(source.volume > 0.9f, $"volume {source.volume}");
            Assert.True(source.isPlaying);
        }

        [Fact]
        public void AFadedClipThatEndsGivesItsPlayerBackToThePool()
        {
            var facade = new AudioPlayerFacade(NewProvider(), "Master");
            // A short clip played through the fade path on the Music group.
            facade.PlayAudioFadeInOut(_ => { }, "tile_tap", AudioMixerType.Music, 0.1f);
            AudioSource source = Object.FindObjectsOfType<AudioSource>().Single();

            // The faded player is also returned when its clip ends, so the one-shot below reuses
            // it.
            Assert.True(PlayerLoop.RunUntil(() => !source.gameObject.activeSelf, 5f));
            facade.PlayOneShot("tile_match");
            Assert.Same(source, Object.FindObjectsOfType<AudioSource>().Single());
        }

        [Fact]
        public void MuteAndUnMuteSetTheExposedVolume()
        {
            var provider = NewProvider();
            var facade = new AudioPlayerFacade(provider, "Master");
            AudioMixer mixer = provider.LoadAsset<AudioMixer>("Master");
            facade.Mute(AudioMixerType.Music);
            facade.UnMute(AudioMixerType.Music);
            Assert.True(mixer.GetFloat("Music/Volume", out float music));
            facade.Mute(AudioMixerType.SFX);
            Assert.True(mixer.GetFloat("SFX/Volume", out float sfx));
            // Mute followed by UnMute on Music leaves the exposed parameter at -5, while Mute
            // alone on SFX sets -80.
            Assert.Equal(-5f, music);
            Assert.Equal(-80f, sfx);
        }
    }

    public class AssetProviderTests : EngineTest
    {
        /// <summary>
        /// Runs frames until the task completes, through MetaGameTest's helper.
        /// </summary>
        private static T Await<T>(Task<T> task) => MetaGameTest.Await(task);

        /// <summary>The preload handles the provider keeps, by the number it hands out for them.</summary>
        private static Dictionary<int, AsyncOperationHandle> Kept(AssetProvider provider) =>
            (Dictionary<int, AsyncOperationHandle>)GameplayScene.Field(provider, "_loadedAssets");

        [Fact]
        public void PreloadsAreKeptUntilReleasedOrDisposedAndLoadsAndInstancesAreHandedBack()
        {
            var provider = new AssetProvider(new AddressableAssetLoader(), new AddressableAssetDownloader());
            // Each preload returns an int that keys its handle in the provider's _loadedAssets
            // dictionary.
            int start = Await(provider.PreloadAssetsAsync<AudioClip>("game_start"));
            int gameplay = Await(provider.PreloadAssetsAsync<AudioClip>("gameplay_audio"));
            AsyncOperationHandle startHandle = Kept(provider)[start];
            AsyncOperationHandle gameplayHandle = Kept(provider)[gameplay];
            Assert.True(startHandle.IsValid());

            // A release lets the handle go once; a second release of the same number is ignored.
            provider.ReleasePreloadedAssets(start);
            provider.ReleasePreloadedAssets(start);
            Assert.False(startHandle.IsValid());
            // Only the gameplay preload is still kept after the start preload's release.
            Assert.Equal(new[] { gameplay }, Kept(provider).Keys);

            Assert.NotNull(Await(provider.LoadAssetAsync<AudioMixer>("Master")));
            // Plain loads and instantiations are handed back to the caller and are not added to
            // the kept preloads.
            Assert.NotNull(Await(provider.InstantiateAsync("Hand", null)).GetComponent<TripleRoyale.Tutorial.HandTutorialMarker>());

            // Disposing lets go of the handles still kept.
            provider.Dispose();
            // Dispose releases the remaining kept handles and empties the dictionary.
            Assert.False(gameplayHandle.IsValid());
            Assert.Empty(Kept(provider));
        }

        [Fact]
        public void MissingKeysEndAsFailuresNotHangs()
        {
            IAssetProvider provider = new AssetProvider(new AddressableAssetLoader(), new AddressableAssetDownloader());
            Task<TextAsset> text = provider.LoadAssetAsync<TextAsset>("NoSuchConfig");
            Task<GameObject> prefab = provider.InstantiateAsync("NoSuchPrefab", null);
            Task<int> label = provider.PreloadAssetsAsync<AudioClip>("no_such_label", null);
            Task<bool> exists = provider.CheckForAsset("NoSuchConfig");

            // Waits up to 5 seconds for all four calls, so a missing key that never completed
            // would fail here instead of hanging.
            Assert.True(PlayerLoop.RunUntil(() => text.IsCompleted && prefab.IsCompleted && label.IsCompleted && exists.IsCompleted, 5f));
            // Each call fails in its own way: the load and preload tasks fault, instantiation
            // gives null, the existence check gives false and the synchronous load gives null.
            Assert.True(text.IsFaulted);
            Assert.Null(prefab.Result);
            Assert.True(label.IsFaulted);
            Assert.False(exists.Result);
            Assert.Null(provider.LoadAsset<TextAsset>("NoSuchConfig"));
        }
    }

    public class ThemeEngineTests : EngineTest
    {
        [Fact]
        public void ThemeColoursAndFontsReachThemedElements()
        {
            // Resets the theme engine's static list and theme so registrations from earlier tests
            // do not count.
            WELRERENThemeEngine.themedActions = new List<System.Action>();
            WELRERENThemeEngine.currentTheme = WELRERENTheme.ThemeOne;
            var font = ScriptableObject.CreateInstance<TMP_FontAsset>();
            // The font is placed in the cache under the name the theme asks for, so no font load
            // is needed.
            WELRERENThemeEngine.FontCache["Montserrat-Medium SDF"] = font;

            var holder = new GameObject("Themed");
            // The holder stays inactive while the components are set up, so the theme is applied
            // with these settings once it is activated.
            holder.SetActive(false);
            var text = holder.AddComponent<WELRERENText>();
            text.useTheme = true;
            text.textType = WELRERENTextType.H2;
            text.textColor = WELRERENTextColors.Error;
            var mesh = holder.AddComponent<WELRERENTextMesh>();
            mesh.useTheme = true;
            mesh.textType = WELRERENTextType.Caption;
            mesh.textColor = WELRERENTextColors.Secondary;
            var image = holder.AddComponent<WELRERENImage>();
            image.useTheme = true;
            // The resulting image colour has alpha 127 where full is 255.
            image.themedColor = new WELRERENColorInPalette(WELRERENColorType.Supporting, WELRERENIndexInPalette._2, 50);
            var sprite = holder.AddComponent<WELRERENSpriteRenderer>();
            sprite.useTheme = true;
            sprite.themedColor = new WELRERENColorInPalette(WELRERENColorType.Gradients1, WELRERENIndexInPalette._1);
            holder.SetActive(true);

            Assert.Same(font, text.font);
            Assert.Equal(WELRERENTheme.H2FontSize, text.fontSize);
            Assert.Equal((Color)WELRERENTheme.ErrorTextColor, text.color);
            Assert.Equal(WELRERENTheme.CaptionFontSize, mesh.fontSize);
            Assert.Equal((Color)new Color32(2, 130, 147, 255), mesh.color);
            Assert.Equal((Color)new Color32(2, 130, 147, 127), image.color);
            Assert.Equal(new Color32(0, 0, 0, 255), sprite.Color);
            // Each of the four themed components registered one action with the engine.
            Assert.Equal(4, WELRERENThemeEngine.themedActions.Count);
            mesh.textColor = WELRERENTextColors.Green;
            // Changing textColor alone is not checked; OnThemedSetup re-applies the theme with the
            // new colour.
            mesh.OnThemedSetup();
            Assert.Equal((Color)WELRERENTheme.GreenTextColor, mesh.color);

            Object.Destroy(holder);
            // After the deferred destroy runs, the destroyed components have removed their actions
            // from the list.
            PlayerLoop.Step();
            Assert.Empty(WELRERENThemeEngine.themedActions);
        }
    }

    public class UnityEventExtensionsTests : EngineTest
    {
        [Fact]
        public void AddListenerOnceFiresOnlyOnce()
        {
            var onComplete = new UnityEvent();
            int calls = 0;
            // The listener removes itself after its first call, so two Invokes count one call.
            onComplete.AddListenerOnce(() => calls++);

            onComplete.Invoke();
            onComplete.Invoke();

            Assert.Equal(1, calls);
        }
    }
}
