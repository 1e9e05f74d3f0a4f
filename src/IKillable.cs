/*
 * Life state with Kill and Resurrect transitions and an isDead query.
 */
namespace ProjectAutomata
{
	public interface IKillable
	{
		bool isDead { get; }

		void Kill();

		void Resurrect();
	}
}
