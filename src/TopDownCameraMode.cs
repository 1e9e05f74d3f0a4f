/*
 * Behaves like the locked camera mode, but its save data is tagged with the TOPDOWN mode.
 */
namespace ProjectAutomata
{
	public class TopDownCameraMode : LockedCameraMode
	{
		public override SavegameCameraData GetSavegameData(UnityEngine.Camera targetCamera)
		{
			SavegameCameraData savegameData = base.GetSavegameData(targetCamera);
			savegameData.mode = CameraModeType.TOPDOWN;
			return savegameData;
		}
	}
}
