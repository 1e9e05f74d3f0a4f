namespace ProjectAutomata
{
	/// <summary>
	/// Running average of the last sampleCount values added; saved with the game.
	/// </summary>
	[SavegameSpecialSerialized]
	public class AverageStatistic
	{
		[SavegameSerialized] private float[] _samples;
		[SavegameSerialized] private int _next;
		[SavegameSerialized] private int _count;

		public AverageStatistic() : this(1)
		{
		}

		public AverageStatistic(int sampleCount)
		{
			_samples = new float[sampleCount];
		}

		/// <summary>
		/// 0 until the first value is added.
		/// </summary>
		public float currentAverage
		{
			get
			{
				float sum = 0f;
				for (int i = 0; i < _count; i++)
					sum += _samples[i];
				return _count == 0 ? 0f : sum / _count;
			}
		}

		public void Add(float value)
		{
			_samples[_next] = value;
			_next = (_next + 1) % _samples.Length;
			if (_count < _samples.Length)
				_count++;
		}
	}
}
