// Stand-in for UnityEngine.Screen and SystemInfo: a fixed 1920x1080 window on a plain desktop.
namespace UnityEngine
{
	public static class Screen
	{
		public static int width { get; private set; } = 1920;
		public static int height { get; private set; } = 1080;
		public static float dpi => 96f;
		public static bool fullScreen { get; set; }
		public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.Windowed;
		public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = 60 };
		public static Resolution[] resolutions => new[]
		{
			new Resolution { width = 1280, height = 720, refreshRate = 60 },
			new Resolution { width = 1920, height = 1080, refreshRate = 60 },
		};
		public static void SetResolution(int width, int height, bool fullscreen) { Screen.width = width; Screen.height = height; fullScreen = fullscreen; }
		public static void SetResolution(int width, int height, FullScreenMode fullscreenMode) { SetResolution(width, height, fullscreenMode != FullScreenMode.Windowed); fullScreenMode = fullscreenMode; }
		public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate) => SetResolution(width, height, fullscreen);
	}

	public enum DeviceType { Unknown, Handheld, Console, Desktop }
	public enum OperatingSystemFamily { Other, MacOSX, Windows, Linux }

	public static class SystemInfo
	{
		public static string deviceModel => "PC";
		public static string deviceName => System.Environment.MachineName;
		public static string deviceUniqueIdentifier => "0";
		public static DeviceType deviceType => DeviceType.Desktop;
		public static string operatingSystem => System.Runtime.InteropServices.RuntimeInformation.OSDescription;
		/// <summary>
		/// Always Linux whatever the host, where Unity reports the real operating system family.
		/// </summary>
		public static OperatingSystemFamily operatingSystemFamily => OperatingSystemFamily.Linux;
		public static int systemMemorySize => 8192;
		public static int processorCount => System.Environment.ProcessorCount;
		public static bool supportsAsyncGPUReadback => false;
		/// <summary>
		/// True for every format, where Unity checks what the graphics device supports.
		/// </summary>
		public static bool SupportsTextureFormat(TextureFormat format) => true;
		public static bool SupportsRenderTextureFormat(RenderTextureFormat format) => true;
	}
}
