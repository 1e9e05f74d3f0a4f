/*
 * Copies a MoneyAgent's infinite-money flag, overdraft flag and starting balance from content
 * data.
 */
namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationComponentModel(componentType = typeof(MoneyAgent))]
    public class CCCMoneyAgentModel : ContentCreationComponentModel<MoneyAgent>
    {
        public bool infiniteMoney;
        public bool canGoNegative;
        /// <summary>
        /// This default of 10000000 applies whenever the data does not set a starting balance.
        /// </summary>
        public int startingBalance = 10000000;

        protected override void _LoadData(MoneyAgent component)
        {
            component.infiniteMoney = infiniteMoney;
            component.canGoNegative = canGoNegative;
            component.startingBalance = startingBalance;
        }
    }
}
