/*
 * Six kinds of action an unlock effect can take on a value.
 */
namespace ProjectAutomata
{
	public enum UnlockEffectActionType
	{
		ADD,
		SUBTRACT,
		ADD_PERCENTAGE,
		SUBTRACT_PERCENTAGE,
		FORMULA,
		INVOKE_METHOD
	}
}
