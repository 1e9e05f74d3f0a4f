/*
 * Task that starts a fade-in or fade-out on a vehicle's fading visualization and, if asked, keeps
 * running until that animation stops.
 */
namespace ProjectAutomata
{
	public class AnimateTask : Task
	{
		private VehicleFadingVisualization _vehicleFading;
		private bool _fadingIn;
		private bool _waitTillFinished;

		public void Setup(VehicleFadingVisualization vehicleFading, bool fadingIn, bool waitTilFinished)
		{
			_waitTillFinished = waitTilFinished;
			_fadingIn = fadingIn;
			_vehicleFading = vehicleFading;
		}

		protected override void StartTask()
		{
			if (_fadingIn)
			{
				_vehicleFading.StartFadeIn();
			}
			else
			{
				_vehicleFading.StartFadeOut(false);
			}
		}

		protected override bool UpdateTask()
		{
			// Returning false ends the task at once; with waiting on, it runs while the fade
			// animates, and a null visualization also ends it.
			if (!_waitTillFinished)
			{
				return false;
			}
			return _vehicleFading?.isAnimating == true;
		}
	}
}
