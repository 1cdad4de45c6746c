namespace MELLAFEN
{
    /// <summary>
    /// A brush icon with no tile or record of its own: erase, player spawn, level exit and
    /// environment.
    /// </summary>
    public class SimpleBrushIcon : SelectableBrushIcon
    {
        private ISimpleBrushSelectedListener _listener;

        public void Initialize(ISimpleBrushSelectedListener listener, TileBrushMode brushMode)
        {
            _listener = listener;
            BrushMode = brushMode;
        }

        protected override void Clicked()
        {
            _listener?.SimpleBrushSelected(this);
        }
    }
}
