using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using DorneRa.Desktop.Localization;

namespace DorneRa.Desktop
{
	/// <summary>
	/// LegacyExchangeWindow
	/// </summary>
	public partial class LegacyExchangeWindow : Window
	{
		private static void PopulateLayout(IServiceProvider serviceProvider, LegacyExchangeWindow window)
		{
			var nameScope = new NameScope();

			window.RequestedThemeVariant = ThemeVariant.Dark;
			BindResource(window, TemplatedControl.ForegroundProperty, "ThemeTextPrimaryBrush");
			Localize(window, Window.TitleProperty, "Replay_IB_Desk_Legacy_import_export_db4cf30", serviceProvider);
			window.Width = 1260D;
			window.Height = 850D;
			window.MinWidth = 950D;
			window.MinHeight = 680D;
			BindResource(window, TemplatedControl.BackgroundProperty, "ThemeCanvasBrush");

			var rootGrid = new Grid
			{
				Margin = new Thickness(20D),
				RowDefinitions = new RowDefinitions("Auto,Auto,*,Auto"),
				RowSpacing = 14D
			};
			window.Content = rootGrid;

			// Header
			var headerPanel = new StackPanel { Spacing = 7D };
			rootGrid.Children.Add(headerPanel);

			var titleText = new TextBlock
			{
				FontSize = 24D,
				FontWeight = FontWeight.SemiBold
			};
			Localize(titleText, TextBlock.TextProperty, "Replay_Legacy_import_export_82d37f2", serviceProvider);
			headerPanel.Children.Add(titleText);

			var introText = new TextBlock { TextWrapping = TextWrapping.Wrap };
			Localize(introText, TextBlock.TextProperty, "Replay_Read_original_Daily_Contracts_Parameters_Acco_1030835", serviceProvider);
			headerPanel.Children.Add(introText);

			// File and library toolbar
			var toolbar = new WrapPanel();
			Grid.SetRow(toolbar, 1);
			rootGrid.Children.Add(toolbar);

			var familySelector = Register(nameScope, "FamilySelector", new ComboBox
			{
				Width = 170D,
				Margin = new Thickness(0D, 0D, 10D, 8D)
			});
			familySelector.SelectionChanged += window.FamilyChanged;
			toolbar.Children.Add(familySelector);

			toolbar.Children.Add(CreateButton(nameScope, serviceProvider, "OpenLegacyButton", "Replay_Open_XML_zip_97ef28b",
				window.OpenFile, true, new Thickness(0D, 0D, 10D, 8D)));

			var librarySelector = Register(nameScope, "LibrarySelector", new ComboBox
			{
				Width = 250D,
				Margin = new Thickness(0D, 0D, 10D, 8D)
			});
			Localize(librarySelector, ComboBox.PlaceholderTextProperty, "Replay_Imported_copies_2af1b85", serviceProvider);
			toolbar.Children.Add(librarySelector);

			toolbar.Children.Add(CreateButton(nameScope, serviceProvider, "OpenCopyButton", "Replay_Open_selected_copy_e1ddaa9",
				window.OpenCopy, false, new Thickness(0D, 0D, 10D, 8D)));
			toolbar.Children.Add(CreateButton(nameScope, serviceProvider, "RefreshLibraryButton", "Replay_Refresh_copies_fb4aa2b",
				window.RefreshLibrary, true, new Thickness(0D, 0D, 10D, 8D)));
			toolbar.Children.Add(CreateButton(nameScope, serviceProvider, "OpenCurrentExportButton", "Replay_Export_current_data_9553b03",
				window.OpenCurrentExport, true, new Thickness(0D, 0D, 0D, 8D)));

			// Dataset preview
			var previewGrid = new Grid
			{
				RowDefinitions = new RowDefinitions("Auto,Auto,*,Auto"),
				RowSpacing = 10D
			};
			Grid.SetRow(previewGrid, 2);
			rootGrid.Children.Add(previewGrid);

			var summaryPanel = new StackPanel { Spacing = 6D };
			var summaryBorder = new Border
			{
				Padding = new Thickness(12D),
				CornerRadius = new CornerRadius(8D),
				Child = summaryPanel
			};
			BindResource(summaryBorder, Border.BackgroundProperty, "ThemeSurface1Brush");
			previewGrid.Children.Add(summaryBorder);

			var datasetSummaryLabel = Register(nameScope, "DatasetSummaryLabel", new TextBlock
			{
				FontWeight = FontWeight.SemiBold
			});
			Localize(datasetSummaryLabel, TextBlock.TextProperty, "Replay_No_file_selected_9bcce07", serviceProvider);
			summaryPanel.Children.Add(datasetSummaryLabel);

			summaryPanel.Children.Add(Register(nameScope, "DatasetScopeLabel", new TextBlock
			{
				TextWrapping = TextWrapping.Wrap
			}));

			var datasetWarningsLabel = Register(nameScope, "DatasetWarningsLabel", new TextBlock
			{
				TextWrapping = TextWrapping.Wrap
			});
			BindResource(datasetWarningsLabel, TextBlock.ForegroundProperty, "ThemeAccentBrush");
			summaryPanel.Children.Add(datasetWarningsLabel);

			var fieldsNote = new TextBlock
			{
				TextWrapping = TextWrapping.Wrap,
				FontSize = 12D,
				Opacity = 0.75D
			};
			Grid.SetRow(fieldsNote, 1);
			Localize(fieldsNote, TextBlock.TextProperty, "Replay_Original_fields_are_shown_as_exported_means_a_9f4d0a1", serviceProvider);
			previewGrid.Children.Add(fieldsNote);

			var rowsScroll = Register(nameScope, "RowsScroll", new ScrollViewer
			{
				HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
				VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
				Content = Register(nameScope, "RowsGrid", new Grid())
			});
			Grid.SetRow(rowsScroll, 2);
			previewGrid.Children.Add(rowsScroll);

			var pagingGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto") };
			Grid.SetRow(pagingGrid, 3);
			previewGrid.Children.Add(pagingGrid);

			pagingGrid.Children.Add(CreateButton(nameScope, serviceProvider, "PreviousPageButton", "Replay_Previous_50f9428",
				window.PreviousPage, false, new Thickness()));

			var pageLabel = Register(nameScope, "PageLabel", new TextBlock
			{
				HorizontalAlignment = HorizontalAlignment.Center,
				VerticalAlignment = VerticalAlignment.Center
			});
			Grid.SetColumn(pageLabel, 1);
			Localize(pageLabel, TextBlock.TextProperty, "Replay_No_rows_loaded_7c1e174", serviceProvider);
			pagingGrid.Children.Add(pageLabel);

			var nextPageButton = CreateButton(nameScope, serviceProvider, "NextPageButton", "Replay_Next_bc98198",
				window.NextPage, false, new Thickness());
			Grid.SetColumn(nextPageButton, 2);
			pagingGrid.Children.Add(nextPageButton);

			// Conversion cards and actions
			var footerGrid = new Grid
			{
				RowDefinitions = new RowDefinitions("Auto,Auto,Auto"),
				RowSpacing = 8D
			};
			Grid.SetRow(footerGrid, 3);
			rootGrid.Children.Add(footerGrid);

			var contractGrid = new Grid
			{
				RowDefinitions = new RowDefinitions("Auto,Auto"),
				RowSpacing = 8D
			};
			var contractReviewLabel = Register(nameScope, "ContractReviewLabel", new TextBlock
			{
				TextWrapping = TextWrapping.Wrap,
				MaxHeight = 100D
			});
			Localize(contractReviewLabel, TextBlock.TextProperty, "Replay_Review_the_selected_Contracts_universe_to_cre_4dd3b51", serviceProvider);
			contractGrid.Children.Add(contractReviewLabel);

			var contractActions = new WrapPanel();
			Grid.SetRow(contractActions, 1);
			contractGrid.Children.Add(contractActions);

			contractActions.Children.Add(CreateButton(nameScope, serviceProvider, "ReviewContractsButton", "Replay_Review_selected_contracts_3ad65d9",
				window.ReviewContracts, true, new Thickness(0D, 0D, 8D, 4D)));
			contractActions.Children.Add(CreateButton(nameScope, serviceProvider, "ChooseLegacyFuturesButton", "Replay_Choose_futures_cfb53cc",
				window.ChooseLegacyFutures, false, new Thickness(0D, 0D, 8D, 4D)));

			var contractPresetNameInput = Register(nameScope, "ContractPresetNameInput", new TextBox
			{
				Width = 180D,
				MaxLength = 80,
				Margin = new Thickness(0D, 0D, 8D, 4D)
			});
			Localize(contractPresetNameInput, TextBox.PlaceholderTextProperty, "Replay_New_preset_name_0ee29d0", serviceProvider);
			contractActions.Children.Add(contractPresetNameInput);

			contractActions.Children.Add(CreateButton(nameScope, serviceProvider, "CreateContractPresetButton", "Replay_Create_new_preset_b2b1faf",
				window.CreateContractPreset, false, new Thickness(0D, 0D, 8D, 4D)));
			contractActions.Children.Add(CreateButton(nameScope, serviceProvider, "OpenCreatedPresetButton", "Replay_Open_in_Presets_6a241b7",
				window.OpenCreatedPreset, false, new Thickness(0D, 0D, 0D, 4D)));

			footerGrid.Children.Add(CreateConversionCard(nameScope, "ContractConversionCard", contractGrid));

			var parameterGrid = new Grid
			{
				ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto"),
				ColumnSpacing = 8D
			};
			var parameterText = new TextBlock
			{
				TextWrapping = TextWrapping.Wrap,
				VerticalAlignment = VerticalAlignment.Center
			};
			Localize(parameterText, TextBlock.TextProperty, "Replay_Review_Parameters_against_the_captured_desk_t_283cd2b", serviceProvider);
			parameterGrid.Children.Add(parameterText);

			var reviewParametersButton = CreateButton(nameScope, serviceProvider, "ReviewParametersButton", "Replay_Review_parameters_6098e87",
				window.ReviewParameters, true, new Thickness());
			Grid.SetColumn(reviewParametersButton, 1);
			parameterGrid.Children.Add(reviewParametersButton);

			var openParameterPresetButton = CreateButton(nameScope, serviceProvider, "OpenParameterPresetButton", "Replay_Open_in_Presets_6a241b7",
				window.OpenCreatedPreset, false, new Thickness());
			Grid.SetColumn(openParameterPresetButton, 2);
			parameterGrid.Children.Add(openParameterPresetButton);

			footerGrid.Children.Add(CreateConversionCard(nameScope, "ParameterConversionCard", parameterGrid));

			footerGrid.Children.Add(CreateHistoryCard(nameScope, serviceProvider, "DailyConversionCard",
				"Replay_Keep_a_verified_Daily_copy_and_review_its_his_13a7316",
				"OpenDailyMarketsButton", "Replay_Save_copy_review_in_Markets_b58deff", window.OpenDailyMarkets));
			footerGrid.Children.Add(CreateHistoryCard(nameScope, serviceProvider, "AccountsConversionCard",
				"Replay_Keep_an_Accounts_copy_and_review_its_balances_91dade5",
				"OpenAccountsHistoryButton", "Replay_Save_copy_review_in_Accounts_4ded4cd", window.OpenAccountsHistory));
			footerGrid.Children.Add(CreateHistoryCard(nameScope, serviceProvider, "TradesConversionCard",
				"Replay_Keep_a_Trades_copy_and_review_completed_trans_28be837",
				"OpenTradesHistoryButton", "Replay_Save_copy_review_in_Trading_677fdb8", window.OpenTradesHistory));

			var importScopeLabel = Register(nameScope, "ImportScopeLabel", new TextBlock
			{
				TextWrapping = TextWrapping.Wrap,
				FontSize = 12D,
				Opacity = 0.75D
			});
			Grid.SetRow(importScopeLabel, 1);
			Localize(importScopeLabel, TextBlock.TextProperty, "Replay_Source_copies_preserve_all_original_rows_Cont_85f28b1", serviceProvider);
			footerGrid.Children.Add(importScopeLabel);

			var statusGrid = new Grid
			{
				ColumnDefinitions = new ColumnDefinitions("*,Auto"),
				ColumnSpacing = 12D
			};
			Grid.SetRow(statusGrid, 2);
			footerGrid.Children.Add(statusGrid);

			var statusLabel = Register(nameScope, "StatusLabel", new TextBlock
			{
				TextWrapping = TextWrapping.Wrap,
				MaxHeight = 70D,
				VerticalAlignment = VerticalAlignment.Center
			});
			Localize(statusLabel, TextBlock.TextProperty, "Replay_Choose_a_family_and_open_a_legacy_XML_zip_fil_016c702", serviceProvider);
			statusGrid.Children.Add(statusLabel);

			var actionPanel = new WrapPanel
			{
				MaxWidth = 580D,
				HorizontalAlignment = HorizontalAlignment.Right
			};
			Grid.SetColumn(actionPanel, 1);
			statusGrid.Children.Add(actionPanel);

			actionPanel.Children.Add(CreateButton(nameScope, serviceProvider, "ImportCopyButton", "Replay_Import_verified_copy_5975b6a",
				window.ImportCopy, false, new Thickness(0D, 0D, 8D, 0D)));
			actionPanel.Children.Add(CreateButton(nameScope, serviceProvider, "ExportLegacyButton", "Replay_Export_XML_zip_14c2cac",
				window.ExportFile, false, new Thickness(0D, 0D, 8D, 0D)));
			actionPanel.Children.Add(CreateButton(nameScope, serviceProvider, "CancelLegacyButton", "Replay_Cancel_77dfd21",
				window.Cancel, false, new Thickness(0D, 0D, 8D, 0D)));
			actionPanel.Children.Add(CreateButton(nameScope, serviceProvider, "CloseLegacyButton", "Replay_Close_bbfa773",
				window.CloseWindow, true, new Thickness()));

			NameScope.SetNameScope(window, nameScope);
			nameScope.Complete();
		}

		private static T Register<T>(INameScope nameScope, string name, T element) where T : StyledElement
		{
			element.Name = name;
			nameScope.Register(name, element);
			return element;
		}

		private static void Localize(AvaloniaObject target, AvaloniaProperty property, string key, IServiceProvider serviceProvider)
		{
			var value = new TrExtension(key).ProvideValue(serviceProvider);
			if (value is BindingBase binding)
				target.Bind(property, binding);
			else
				target.SetValue(property, value);
		}

		private static void BindResource(Control target, AvaloniaProperty property, string resourceKey)
		{
			target.Bind(property, target.GetResourceObservable(resourceKey));
		}

		private static Button CreateButton(INameScope nameScope, IServiceProvider serviceProvider, string name, string contentKey,
			EventHandler<RoutedEventArgs> click, bool isEnabled, Thickness margin)
		{
			var button = Register(nameScope, name, new Button
			{
				IsEnabled = isEnabled,
				Margin = margin
			});
			Localize(button, ContentControl.ContentProperty, contentKey, serviceProvider);
			button.Click += click;
			return button;
		}

		private static Border CreateConversionCard(INameScope nameScope, string name, Control child)
		{
			var card = Register(nameScope, name, new Border
			{
				IsVisible = false,
				Padding = new Thickness(12D),
				CornerRadius = new CornerRadius(8D),
				Child = child
			});
			BindResource(card, Border.BackgroundProperty, "ThemeSurface1Brush");
			return card;
		}

		private static Border CreateHistoryCard(INameScope nameScope, IServiceProvider serviceProvider, string cardName, string textKey,
			string buttonName, string buttonKey, EventHandler<RoutedEventArgs> click)
		{
			var grid = new Grid
			{
				ColumnDefinitions = new ColumnDefinitions("*,Auto"),
				ColumnSpacing = 8D
			};

			var text = new TextBlock
			{
				TextWrapping = TextWrapping.Wrap,
				VerticalAlignment = VerticalAlignment.Center
			};
			Localize(text, TextBlock.TextProperty, textKey, serviceProvider);
			grid.Children.Add(text);

			var button = CreateButton(nameScope, serviceProvider, buttonName, buttonKey, click, true, new Thickness());
			Grid.SetColumn(button, 1);
			grid.Children.Add(button);

			return CreateConversionCard(nameScope, cardName, grid);
		}
	}
}
