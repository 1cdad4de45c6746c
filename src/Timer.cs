namespace MELLAFEN
{
    /// <summary>
    /// Stopwatch on game time (UnityEngine.Time.time). Start restarts it from zero, Pause
    /// freezes Time at its current value, AddTime moves it forward. A saved timer keeps its
    /// elapsed time and goes on running after a load.
    /// </summary>
    public class Timer : IBeforeSave, IAfterLoad
    {
        [Save] private bool _started;
        [Save] private float _elapsed;
        private float _startedAt;

        public bool Started => _started;

        public float Time => _started ? _elapsed + UnityEngine.Time.time - _startedAt : _elapsed;

        public void Start()
        {
            _started = true;
            _elapsed = 0f;
            _startedAt = UnityEngine.Time.time;
        }

        public void Pause()
        {
            _elapsed = Time;
            _started = false;
        }

        public void AddTime(float time)
        {
            _elapsed += time;
        }

        public void OnBeforeSave()
        {
            _elapsed = Time;
            _startedAt = UnityEngine.Time.time;
        }

        public void OnAfterLoad()
        {
            _startedAt = UnityEngine.Time.time;
        }
    }
}
