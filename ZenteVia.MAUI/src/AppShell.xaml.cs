/*
 * Builds the shell around a single MainPage created from the given view model and hides the
 * navigation bar and its shadow on the shell, the page and its content item. If any step throws,
 * the items are replaced by one error page showing the exception, which is also written to the
 * console.
 */
using System;
using ZenteVia.Presentation.ViewModels;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace ZenteVia.MAUI;

public partial class AppShell : Shell
{
	public AppShell(MainViewModel mainViewModel)
	{
		try
		{
			InitializeComponent();
			Shell.SetNavBarIsVisible(this, false);
			Shell.SetNavBarHasShadow(this, false);

			var mainPage = new MainPage(mainViewModel);
			Shell.SetNavBarIsVisible(mainPage, false);
			Shell.SetNavBarHasShadow(mainPage, false);
			NavigationPage.SetHasNavigationBar(mainPage, false);

			var mainContent = new ShellContent
			{
				Title = "Home",
				Route = "MainPage",
				Content = mainPage
			};
			Shell.SetNavBarIsVisible(mainContent, false);
			Shell.SetNavBarHasShadow(mainContent, false);

			// Clearing first leaves exactly one item, whatever the XAML declared.
			Items.Clear();
			Items.Add(mainContent);
		}
		catch (Exception ex)
		{
			// 例外が発生した場合のフォールバック
			Items.Clear();
			// Items was cleared just above, so any content added before the failure is discarded
			// and the error page is the only item.
			Items.Add(new ShellContent
			{
				Content = new ContentPage
				{
					Content = new ScrollView
					{
						Content = new Label
						{
							Text = $"AppShell作成エラー:\n{ex}",
							TextColor = Colors.Red,
							Margin = new Thickness(20)
						}
					}
				}
			});
			
			Console.WriteLine($"[CREATE5] AppShell初期化エラー: {ex}");
		}
	}
}
