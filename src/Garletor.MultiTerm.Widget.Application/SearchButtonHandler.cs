using System.Collections.Generic;
using Garletor.MultiTerm.Client.UI.WPF.Controls;

namespace Garletor.MultiTerm.Widget.Application
{
    /// <summary>
    /// Fills a SplitButton with the search providers and knows which one is current.
    /// </summary>
    internal class SearchButtonHandler
    {
        private readonly SplitButton _Button;
        private readonly WidgetSettings _WidgetSettings;

        internal SearchButtonHandler(SplitButton button, WidgetSettings widgetSettings)
        {
            _Button = button;
            _WidgetSettings = widgetSettings;
        }

        /// <summary>
        /// The provider the button runs.
        /// </summary>
        internal WebSearchProvider CurrentProvider
        {
            get { return _Button.CurrentItem == null ? null : (WebSearchProvider)_Button.CurrentItem.Tag; }
        }

        /// <summary>
        /// Lists the widget's own provider (a termbase search) when asked, then the web providers; the
        /// provider with the given name becomes current, else the first.
        /// </summary>
        internal void SetupSearchButton(string currentProviderName, bool addWidgetProvider, bool addWebProviders)
        {
            var providers = new List<WebSearchProvider>();
            if (addWidgetProvider)
                providers.Add(new WebSearchProvider { Name = WebSearchProvider.GARLETORProviderName });
            if (addWebProviders)
                providers.AddRange(_WidgetSettings.GetWebSearchProviders());

            _Button.Items.Clear();
            _Button.CurrentItem = null;
            foreach (var provider in providers)
            {
                var icon = provider.Icon == null ? null : new System.Windows.Controls.Image { Source = SharedUi.SourceFromBitmap(provider.Icon), Width = 16, Height = 16 };
                var item = _Button.AddItem(provider.Name, icon, provider);
                if (_Button.CurrentItem == null || provider.Name == currentProviderName)
                    _Button.CurrentItem = item;
            }
        }
    }
}
