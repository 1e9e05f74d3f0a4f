/*
 * Builds a TechTreeGenericUnlockEffect from content data. The effect's generic unlock is fetched
 * by name through GameData.instance. Each data action is converted with its own Get() into the
 * runtime TechTreeGenericUnlockEffectAction, which carries the target component type and index,
 * the field or property name, an operator value, an optional formula, and apply and revert method
 * names.
 */
using System.Linq;
using Newtonsoft.Json;

namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationComponentModel(componentType = typeof(TechTreeGenericUnlockEffect))]

    public class CCCTechTreeGenericUnlockEffectModel : ContentCreationComponentModel<TechTreeGenericUnlockEffect>
    {
        public string genericUnlock;
        public TechTreeGenericUnlockEffectAction[] actions;

        protected override void _LoadData(TechTreeGenericUnlockEffect component)
        {
            // Select keeps the data order, so the actions run in the order they are listed. A null
            // actions array throws ArgumentNullException.
            component.actions       = actions.Select(a => a.Get()).ToArray();
            // Uses GameData.instance.GetAsset directly rather than ContentCreationUtil to look up
            // the unlock by name.
            component.genericUnlock = GameData.instance.GetAsset<TechTreeGenericUnlock>(genericUnlock);
        }

        /// <summary>
        /// Data-side twin of the runtime action type. It holds strings and plain values until Get()
        /// resolves the formula.
        /// </summary>
        public class TechTreeGenericUnlockEffectAction
        {
            /// <summary>
            /// The action type is read from and written to JSON as its enum name.
            /// </summary>
            [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
            public UnlockEffectActionType actionType;
            public bool takeAllComponents;

            public string componentType;
            public int    componentIndex;

            public string fieldPropertyName;

            public double operatorValue;
            public string formula;

            public string methodName;
            public string revertMethodName;

            public bool ignoreIfComponentIsNotFound;

            /// <summary>
            /// Copies every field one to one. The only lookup is the formula, which is resolved by
            /// name from game data.
            /// </summary>
            public ProjectAutomata.TechTreeGenericUnlockEffectAction Get()
            {
                var result = new ProjectAutomata.TechTreeGenericUnlockEffectAction();

                result.actionType            = this.actionType;
                result.takeAllComponents     = this.takeAllComponents;
                result.componentType         = this.componentType;
                result.componentIndex        = this.componentIndex;
                result.fieldPropertyName     = this.fieldPropertyName;
                result.formula               = ContentCreationUtil.ResolveGameDataAsset<Formula>(this.formula);
                result.ignoreIfComponentIsNotFound = this.ignoreIfComponentIsNotFound;
                result.methodName            = this.methodName;
                result.revertMethodName      = this.revertMethodName;
                result.operatorValue         = this.operatorValue;
                return result;
            }
        }
    } 
}
