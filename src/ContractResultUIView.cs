/*
 * Turns a contract result into display values, formatting its money once at construction, so later
 * changes to the result are not reflected.
 */
using ProjectAutomata;

public class ContractResultUIView {
    private ContractResult result;

    public ContractResultUIView()
        : this(new ContractResult()) { }

    public ContractResultUIView(ContractResult contractResult) {
        result = contractResult;

        monetaryRewardString = Currency.ToString((float)result.money, CurrencyFormat.AUTO);

        money = result.money;
    }

    public string monetaryRewardString { get; private set; }
    public ulong money { get; private set; }
}
