/*
 * Where a logistic request view model is shown: nowhere, the requests module, or the logistic
 * routes panel.
 */
namespace ProjectAutomata
{
	public enum LogisticRequestViewModelContext
	{
		NONE,
		REQUESTS_MODULE,
		LOGISTIC_ROUTES_PANEL
	}
}
