/*
 * Builds the sign-in form in code and keeps it in step with LoginViewModel. Typing is pushed into
 * the view model, the buttons run its commands, and every property change re-renders the whole
 * form on the UI thread. While the view model reports waiting, the ID box is disabled and the
 * sign-in button gives way to the code, its hint and a cancel button. Leaving the page cancels a
 * pending sign-in, and unloading detaches the handler and disposes the view model.
 */
using System.ComponentModel;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using velsaRa.Client.Controls;
using velsaRa.Presentation.ViewModels.Pages;

namespace velsaRa.Client.Views.Pages;

/// <summary>
/// Sign-in: the national ID starts it, the 5-digit code shows while the phone approves; the demo entry opens demo
/// mode. The shell leaves this page once a session is set.
/// </summary>
public sealed partial class LoginPage : Page
{
    private readonly TextBlock _title = PageLayout.Text(string.Empty, "HeroTitleTextBlock");
    private readonly TextBlock _subtitle = PageLayout.Text(string.Empty, "SubtleSubtitleTextBlock");
    private readonly TextBox _nationalId = new() { MaxWidth = 320, HorizontalAlignment = HorizontalAlignment.Left };
    private readonly Button _signIn = new() { Style = (Style)Microsoft.UI.Xaml.Application.Current.Resources["AccentButtonStyle"] };
    private readonly StackPanel _waiting = PageLayout.Column(8);
    private readonly TextBlock _code = new() { FontSize = 40, FontWeight = FontWeights.Bold, CharacterSpacing = 300, IsTextSelectionEnabled = true };
    private readonly TextBlock _codeHint = PageLayout.Text(string.Empty, "SubtleSubtitleTextBlock");
    private readonly Button _cancel = new();
    private readonly InfoBar _error = new() { Severity = InfoBarSeverity.Error, IsClosable = false };
    private readonly TextBlock _demoHint = PageLayout.Text(string.Empty, "SubtleSubtitleTextBlock");
    private readonly Button _demo = new();

    public LoginViewModel ViewModel { get; }

    public LoginPage()
    {
        ViewModel = App.Services.GetRequiredService<LoginViewModel>();
        InitializeComponent();

        var root = PageLayout.Column(20);
        root.MaxWidth = 640;
        root.HorizontalAlignment = HorizontalAlignment.Center;
        Content = PageLayout.Scroll(root);
        root.Children.Add(_title);
        root.Children.Add(_subtitle);

        var form = PageLayout.Column(12);
        form.Children.Add(_nationalId);
        form.Children.Add(_signIn);
        _waiting.Children.Add(_code);
        _waiting.Children.Add(_codeHint);
        _waiting.Children.Add(_cancel);
        form.Children.Add(_waiting);
        form.Children.Add(_error);
        root.Children.Add(PageLayout.Card(form));

        var demo = PageLayout.Column(10);
        demo.Children.Add(_demoHint);
        demo.Children.Add(_demo);
        root.Children.Add(PageLayout.Card(demo));

        // Pushes the text one way on every keystroke. Render writes the text back only when the
        // two values differ.
        _nationalId.TextChanged += (_, _) => ViewModel.NationalId = _nationalId.Text;
        _signIn.Command = ViewModel.SignInCommand;
        _cancel.Command = ViewModel.SignInCancelCommand;
        _demo.Command = ViewModel.StartDemoCommand;
        ViewModel.PropertyChanged += OnViewModelChanged;
        // Renders once now, so labels and visibility are right before the first property change
        // arrives.
        Render();

        // The page disposes the view model it resolved, after unhooking its handler.
        Unloaded += (_, _) =>
        {
            ViewModel.PropertyChanged -= OnViewModelChanged;
            ViewModel.Dispose();
        };
    }

    protected override void OnNavigatedFrom(NavigationEventArgs e)
    {
        // Leaving while the phone approval is pending stops the wait.
        if (ViewModel.SignInCancelCommand.CanExecute(null))
        {
            ViewModel.SignInCancelCommand.Execute(null);
        }
        base.OnNavigatedFrom(e);
    }

    private void OnViewModelChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Renders in place on the UI thread and queues the render from any other thread, because
        // controls may only be touched on their own thread.
        if (DispatcherQueue.HasThreadAccess) Render();
        else DispatcherQueue.TryEnqueue(Render);
    }

    private void Render()
    {
        _title.Text = ViewModel.Title;
        _subtitle.Text = ViewModel.Subtitle;
        _nationalId.Header = ViewModel.NationalIdLabel;
        // Writing Text raises TextChanged, which writes back to the view model and can fire
        // PropertyChanged again. Comparing first stops that round trip.
        if (_nationalId.Text != ViewModel.NationalId) _nationalId.Text = ViewModel.NationalId;
        _nationalId.IsEnabled = !ViewModel.IsWaiting;
        _signIn.Content = ViewModel.SignInLabel;
        // Sign-in and the waiting panel are exclusive, so exactly one of them is visible at a
        // time.
        _signIn.Visibility = ViewModel.IsWaiting ? Visibility.Collapsed : Visibility.Visible;
        _waiting.Visibility = ViewModel.IsWaiting ? Visibility.Visible : Visibility.Collapsed;
        _code.Text = ViewModel.Code ?? string.Empty;
        _codeHint.Text = ViewModel.CodeHint;
        _cancel.Content = ViewModel.CancelLabel;
        // A null message shows as empty text. Whether the bar is open follows HasError, not the
        // message.
        _error.Message = ViewModel.ErrorMessage ?? string.Empty;
        _error.IsOpen = ViewModel.HasError;
        _demoHint.Text = ViewModel.DemoHint;
        _demo.Content = ViewModel.DemoLabel;
    }
}
