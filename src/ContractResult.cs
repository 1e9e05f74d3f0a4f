/*
 * Holds a contract outcome as an unsigned money amount plus a separate sign; the generator uses +1
 * for rewards and -1 for penalties.
 */
namespace ProjectAutomata
{
	[SavegameSpecialSerialized]
	public class ContractResult
	{
		public ContractResult()
		{
		}

		public ContractResult(ulong money, int sign)
		{
			this.money = money;
			this.sign = sign;
		}

		public ulong money
		{
			get
			{
				return this._money;
			}
			set
			{
				this._money = value;
			}
		}

		public int sign
		{
			get
			{
				return this._sign;
			}
			set
			{
				this._sign = value;
			}
		}

		[SavegameSerialized]
		private ulong _money;

		[SavegameSerialized]
		private int _sign;
	}
}
