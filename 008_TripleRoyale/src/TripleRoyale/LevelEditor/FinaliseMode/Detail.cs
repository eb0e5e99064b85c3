/*
 * Editor UI row that shows a label and a value in two WELRERENText fields, each set independently
 * through its update method.
 */
using WELREREN;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TripleRoyale.LevelEditor.FinaliseMode
{
    public class Detail : MonoBehaviour
    {
        [SerializeField] private WELRERENText label;
        [SerializeField] private WELRERENText value;

        public void UpdateValue(string valueText)
        {
            value.text = valueText;
        }

        public void UpdateLabel(string labelText)
        {
            label.text = labelText;
        }
    }
}
