/*
 * Data asset naming a bill category with an icon and display name; bills save it by its asset
 * name.
 */
using SVGImporter;
using UnityEngine;

namespace ProjectAutomata {
    [System.Serializable, SavegameGameDataObject(gameDataType = "moneyBillCategories")]
    public class MoneyBillCategory : ScriptableObject {
        public SVGAsset svgIcon;
        public string categoryName;

        public override string ToString() {
            return "Money Bill Category " + categoryName;
        }
    }
}
