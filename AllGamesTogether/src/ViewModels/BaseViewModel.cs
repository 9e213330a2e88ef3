/*
 * Base for view models, providing change notification, stored navigation and view lifecycle hooks.
 * SendAppearing and SendDisappearing forward to virtual handlers with the view model as sender. On
 * appearing, the color from GetStatusBarColor is passed to a platform status bar service.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using AllGames_Together.Models;
using Xamarin.Forms;

namespace AllGames_Together.ViewModels
{
    public class BaseViewModel : INotifyPropertyChanged
    {
        public User User => User.Current;
        public virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

	    /// <summary>
	    /// Overrides that do not call the base leave Navigation unset.
	    /// </summary>
	    public virtual void Init(INavigation navigation, object obj)
	    {
	        Navigation = navigation;
	    }

        protected INavigation Navigation { get; set; }

        public void SendAppearing()
        {
            ViewIsAppearing(this, System.EventArgs.Empty);
        }

        public void SendDisappearing()
        {
            ViewIsDisappearing(this, System.EventArgs.Empty);
        }

        protected virtual void ViewIsAppearing(object sender, System.EventArgs e)
        {
            // Resolves the platform implementation on every appearance, so a subclass changes the
            // color only by overriding GetStatusBarColor.
            DependencyService.Get<AllGamesLib.Interfaces.ISetStatusBarColor>().SetColor(GetStatusBarColor());
        }

        protected virtual void ViewIsDisappearing(object sender, System.EventArgs e)
        {
        }

        public virtual string GetStatusBarColor()
        {
            return null;
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
