namespace Garletor.MultiTerm.Widget.Application
{
    /// <summary>
    /// An entry of the mouse gesture drop-downs: the code stored in the settings and the text shown.
    /// </summary>
    internal class MouseActionComboItem
    {
        private readonly string _Text;

        internal MouseActionComboItem(int itemData, string text)
        {
            ItemData = itemData;
            _Text = text;
        }

        internal int ItemData { get; private set; }

        public override string ToString()
        {
            return _Text;
        }
    }
}
