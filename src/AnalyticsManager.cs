/*
 * Gives the rest of the game one manager to report milestones to, from game and tutorial start
 * through building, research, contracts and loans to bankruptcy, giving up and winning. Every
 * method body is empty, so each call returns at once and changes no state.
 */
namespace ProjectAutomata
{
	/// <summary>
	/// Stand-in for the analytics service, which is not rebuilt: it takes the game's events and
	/// sends nothing.
	/// </summary>
	public class AnalyticsManager : ManagerBehaviour<AnalyticsManager>
	{
		public Recipe carPrototypeRecipe;
		public BuildingCategory carFacilityCategory;

		public void StartingGame() { }
		/// <summary>
		/// The setup values are taken and dropped; nothing here stores them.
		/// </summary>
		public void StartingNewGame(DifficultyScreenViewModel.GameMode gameMode, int preset, int size, float regionSize) { }
		public void TutorialStart(int tutorialIndex) { }
		public void TutorialStep(int tutorialIndex, int stepIndex) { }
		public void BuidingConstructed(Building building) { }
		public void CarFactoryConstructed(Building building) { }
		public void CarRecipeStarted(Recipe recipe) { }
		public void ResearchUnlocked(TechTreeUnlock unlock) { }
		public void ContractCompleted(bool fulfilled) { }
		public void LoanTakenOut(float amount) { }
		public void BankruptcyLoanTakenOut() { }
		public void PlayerBankrupt() { }
		public void PlayerGivesUp() { }
		/// <summary>
		/// years and score are accepted as given and stored nowhere.
		/// </summary>
		public void PlayerWon(int years, int score) { }
	}
}
