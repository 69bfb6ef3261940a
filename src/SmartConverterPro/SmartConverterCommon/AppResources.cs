using System.Collections.Generic;
using System.Windows;
using SmartConverterPro;

namespace SmartConverterCommon
{
    /// <summary>
    /// The poster choices the metadata finders remember, kept by the main window.
    /// </summary>
    public static class AppResources
    {
        public static Dictionary<string, string> getDefaultPosters()
        {
            return ((MainWindow)Application.Current.MainWindow).getDefaultPosters();
        }

        public static void setDefaultPoster(string key, int index)
        {
            ((MainWindow)Application.Current.MainWindow).setDefaultPoster(key, index);
        }
    }
}
