// Stand-in for the ModernUI library's ModernWindow: shows a row of title links, a background and the page given by ContentSource.
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using FirstFloor.ModernUI.Presentation;
using FirstFloor.ModernUI.Windows.Navigation;

namespace FirstFloor.ModernUI.Windows.Controls
{
    public class ModernWindow : Window
    {
        public static readonly RoutedCommand NavigateLinkCommand = new RoutedCommand(nameof(NavigateLinkCommand), typeof(ModernWindow));

        public static readonly DependencyProperty BackgroundContentProperty = DependencyProperty.Register(
            nameof(BackgroundContent), typeof(object), typeof(ModernWindow));

        public static readonly DependencyProperty ContentSourceProperty = DependencyProperty.Register(
            nameof(ContentSource), typeof(Uri), typeof(ModernWindow),
            new PropertyMetadata(null, (d, e) => ((ModernWindow)d).Content = e.NewValue == null ? null : Application.LoadComponent((Uri)e.NewValue)));

        static ModernWindow()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ModernWindow), new FrameworkPropertyMetadata(typeof(ModernWindow)));
        }

        public ModernWindow()
        {
            CommandBindings.Add(new CommandBinding(NavigateLinkCommand, OnNavigateLink));
        }

        public ObservableCollection<Link> TitleLinks { get; } = new ObservableCollection<Link>();

        public DefaultLinkNavigator LinkNavigator { get; } = new DefaultLinkNavigator();

        public object BackgroundContent
        {
            get { return GetValue(BackgroundContentProperty); }
            set { SetValue(BackgroundContentProperty, value); }
        }

        public Uri ContentSource
        {
            get { return (Uri)GetValue(ContentSourceProperty); }
            set { SetValue(ContentSourceProperty, value); }
        }

        private void OnNavigateLink(object sender, ExecutedRoutedEventArgs e)
        {
            var source = e.Parameter as Uri;
            if (source == null)
            {
                return;
            }

            if (LinkNavigator.Commands.TryGetValue(source, out ICommand command))
            {
                if (command.CanExecute(null))
                {
                    command.Execute(null);
                }
            }
            else if (!source.IsAbsoluteUri)
            {
                ContentSource = source;
            }
        }
    }
}
