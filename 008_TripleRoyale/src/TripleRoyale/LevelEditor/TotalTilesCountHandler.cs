/*
 * Shows the board's tile count in green when it divides into sets of three and red otherwise; for
 * example, 30 is green and 31 red. Reset shows zero, which is green.
 */
using UnityEngine;
using TMPro;

namespace TripleRoyale.LevelEditor
{
    public class TotalTilesCountHandler : MonoBehaviour
    {
        [SerializeField] private TMP_Text totalTilesCountText;

        public void ChangeTilesCount(int totalTilesCount)
        {
            totalTilesCountText.SetText($"Total Tiles - {totalTilesCount}");
            if (totalTilesCount % 3 == 0)
            {
                totalTilesCountText.color = Color.green;
                return;
            }
            totalTilesCountText.color = Color.red;
        }

        public void Reset()
        {
            ChangeTilesCount(0);
        }
    }
}
