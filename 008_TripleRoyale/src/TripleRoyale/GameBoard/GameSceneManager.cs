/*
 * Wires up the gameplay camera and lays out the board and tile rack. Start stacks the UI camera
 * onto the scene camera and caches the CameraViewPortHandler from the camera's GameObject.
 * Initialize then publishes three serialized components as DependencyProvider singletons, computes
 * the resolution through that cached handler, and places the rack and board by experiment variant,
 * so Start must have run before Initialize. Dispose removes those bindings. ChangeBackground plays
 * a tween that brings up the secondary background when it starts.
 */
using ObsaRio.DependencyManagement;
using TripleRoyale.Common;
using TripleRoyale.Reponsive;
using TripleRoyale.TileMapArea;
using UnityEngine;
using System;
using System.Collections;
using UnityEngine.Rendering.Universal;
using UnityEngine.Events;
using TripleRoyale.DailyChallenge.StickerPage.Sticker;
using DG.Tweening;
using Extensions.UnityEventExtensions;

namespace TripleRoyale.GameBoard
{
    /// <summary>
    /// This class is responsible for setting up the game camera and scene transform variables (i.e. 
    /// 	within paramters and scope of the game). It need to handle the effect different resolutions
    /// 	have on the game and should help make sure the game looks the way we want it to in both
    /// 	landscape and portrait mode.
    /// </summary>
    public class GameSceneManager : MonoBehaviour, IDisposable
    {
        /// <summary>
        /// Experiment key read in UpdateGameBoardPositionBasedOnTileRackPosition; variant 1 selects
        /// the layout with the rack on top.
        /// </summary>
        private const string TILE_RACK_POS_EXPERIMENT = "tile_rack_pos";
        [SerializeField] private Camera sceneCamera;  // ...Camera to render the game.
        [SerializeField] public GameBackgroundManager gameBackgroundManagerPrimary;
        [SerializeField] public GameBackgroundManager gameBackgroundManagerSecondary;
        [SerializeField] private DoTweenAnimationSequencer changeBackgroundTween;
        [SerializeField] public GameBoardTileAssetProvider gameBoardTileAssetProvider;
        [SerializeField] private GameboardTransformTuner gameboardTransformTuner;
        [SerializeField] public TileRackFacade tileRackFacade;
        [SerializeField] public Transform gameBoard;
        [SerializeField] public Transform boardParent;
        [SerializeField] public StickerGameplayController stickerGameplayController;

        private CameraViewPortHandler _cameraViewPortHandler;
        private Transform _tileRackTransform;
        /// <summary>
        /// World positions for the two layouts: the board sits at y 1 with the rack at y -5.8, or
        /// in the swapped layout at y -0.5 with the rack at y 5.8.
        /// </summary>
        private readonly Vector3 _playAreaTopPos = new Vector3(0f, 1f, 0f);
        private readonly Vector3 _playAreaBottomPos = new Vector3(0f, -0.5f, 0f);
        private readonly Vector3 _tileRackBottomPos = new Vector3(0f, -5.8f, 0f);
        private readonly Vector3 _tileRackTopPos = new Vector3(0f, 5.8f, 0f);

        public Transform BoardParent
        {
            get { return boardParent; }
        }

        private void Start()
        {
            Camera uiCamera = PSScreenManager.UICamera;
            UniversalAdditionalCameraData cameraData = sceneCamera.GetUniversalAdditionalCameraData();

            // Adding the UI camera to the URP camera stack renders it as an overlay on top of the
            // scene camera's output.
            cameraData.cameraStack.Add(uiCamera);
            _cameraViewPortHandler = sceneCamera.gameObject.GetComponent<CameraViewPortHandler>();
        }
        
        public void Initialize()
        {
            DependencyProvider.BindInstanceAsSingle(gameBoardTileAssetProvider);
            DependencyProvider.BindInstanceAsSingle(tileRackFacade);
            DependencyProvider.BindInstanceAsSingle(gameboardTransformTuner);
            gameBoardTileAssetProvider.Initialize();
            // Cached here because AdjustRackPosition and the layout step below both write to the
            // rack's transform.
            _tileRackTransform = tileRackFacade.transform;
            UpdateCameraOrthographicSize();
            UpdateGameBoardPositionBasedOnTileRackPosition();
        }
        
        private void UpdateCameraOrthographicSize()
        {
            _cameraViewPortHandler.ComputeResolution();
        }

        private void UpdateGameBoardPositionBasedOnTileRackPosition()
        {
            // Any other variant falls through to the default layout, with the rack at the bottom
            // and the board above it.
            if (ExperimentWrapper.Instance.GetChosenVariant(TILE_RACK_POS_EXPERIMENT) == 1)
            {
                _tileRackTransform.position = _tileRackTopPos;
                gameBoard.position = _playAreaBottomPos;
                return;
            }

            _tileRackTransform.position = _tileRackBottomPos;
            gameBoard.position = _playAreaTopPos;
        }
        
        public void AdjustRackPosition(Vector3 rackPosition)
        {
            // Converts the world-space point into boardParent's local space and assigns it as the
            // rack's local position, which puts the rack on rackPosition only while the rack is a
            // child of boardParent.
            Vector3 positionInParentSpace = boardParent.InverseTransformPoint(rackPosition);
            _tileRackTransform.localPosition = positionInParentSpace;
        }

        public void Dispose()
        {
            DependencyProvider.UnbindInstanceAsSingle<TileRackFacade>();
            DependencyProvider.UnbindInstanceAsSingle<GameBoardTileAssetProvider>();
            DependencyProvider.UnbindInstanceAsSingle<GameboardTransformTuner>();
            gameBackgroundManagerPrimary.Dispose();
            _cameraViewPortHandler.Dispose();
        }

        public IEnumerator ChangeBackground()
        {
            // The listener is attached before Play so that OnStartBackgroundChange runs when the
            // tween starts.
            changeBackgroundTween.onStart.AddListenerOnce(OnStartBackgroundChange);
            yield return changeBackgroundTween.Play();
        }

        private void OnStartBackgroundChange()
        {
            // The secondary background is activated before Initialise and
            // LoadNextChapterBackground run on it.
            gameBackgroundManagerSecondary.gameObject.SetActive(true);
            gameBackgroundManagerSecondary.Initialise();
            gameBackgroundManagerSecondary.LoadNextChapterBackground();
        }

        public void ChangeBg()
        {
            gameBackgroundManagerPrimary.ChangeBg();
        }
    }
}
