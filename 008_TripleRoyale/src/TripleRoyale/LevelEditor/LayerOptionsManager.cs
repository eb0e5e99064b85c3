/*
 * Passes level-editor button presses and Ctrl/Cmd+Z key presses on to handlers that other code
 * assigns to its public Action fields. Initialise wires the add, delete and undo buttons to
 * private relays. The two symmetry methods are public, so they can be bound from outside, and they
 * invoke their actions the same way. Every action is invoked with a null check, so an action left
 * unassigned does nothing.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace TripleRoyale.LevelEditor
{
    public class LayerOptionsManager : MonoBehaviour
    {
        [SerializeField] private Button addButton;
        [SerializeField] private Button deleteButton;
        [SerializeField] private Button undoButton;
        [SerializeField] private Toggle symmetryX;
        [SerializeField] private Toggle symmetryY;

        /// <summary>
        /// Owners assign these after construction; each one is invoked through ?.Invoke, so any
        /// action left null makes its control a no-op.
        /// </summary>
        public Action AddLayerAction;
        public Action DeleteLayerAction;
        public Action UndoAction;
        public Action SymXAction;
        public Action SymYAction;

        /// <summary>
        /// Removing before adding keeps one listener per button when the editor reloads and calls
        /// this again.
        /// </summary>
        public void Initialise()
        {
            addButton.onClick.RemoveListener(AddLayer);
            addButton.onClick.AddListener(AddLayer);
            deleteButton.onClick.RemoveListener(DeleteLayer);
            deleteButton.onClick.AddListener(DeleteLayer);
            undoButton.onClick.RemoveListener(UndoFunc);
            undoButton.onClick.AddListener(UndoFunc);
            
        }

        public void SymmetryYFunc(bool val)
        {
            SymYAction?.Invoke();
        }
        
        public void SymmetryXFunc(bool val)
        {
            SymXAction?.Invoke();
        }
        
        private void UndoFunc()
        {
            UndoAction?.Invoke();
        }

        private void DeleteLayer()
        {
            DeleteLayerAction?.Invoke();
        }

        private void AddLayer()
        {
            AddLayerAction?.Invoke();
        }

        public void Update()
        {
            // Either left Command or left Control must be held while Z is pressed. GetKeyDown is
            // true only on the frame Z goes down, so holding Z fires undo once, not every frame.
            if (Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.LeftControl))
            {
                if (Input.GetKeyDown(KeyCode.Z))
                {
                    UndoFunc();
                }
            }
        }
    }
}
