using UnityEngine;

namespace ZaltaTia.Seasons
{
    /// <summary>
    /// Shows the symbol of one season at a time, one child object per season in Season order.
    /// </summary>
    public abstract class PineSymbol : BaseMonoBehaviour
    {
        public GameObject[] seasonSymbols;

        public void changeSymbol(Season _season)
        {
            for (int i = 0; i < seasonSymbols.Length; i++)
            {
                if (seasonSymbols[i])
                    seasonSymbols[i].SetActive(i == (int)_season);
            }
        }

        public void show()
        {
            gameObject.SetActive(true);
        }

        public void hide()
        {
            gameObject.SetActive(false);
        }
    }
}
