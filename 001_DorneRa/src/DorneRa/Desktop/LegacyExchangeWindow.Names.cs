using Avalonia.Controls;

namespace DorneRa.Desktop;

/// <summary>
/// The named controls of the layout that LegacyExchangeWindow.axaml.g.cs builds in code. They are
/// null until InitializeComponent has run.
/// </summary>
public partial class LegacyExchangeWindow
{
    private ComboBox FamilySelector = null!;
    private Button OpenLegacyButton = null!;
    private ComboBox LibrarySelector = null!;
    private Button OpenCopyButton = null!;
    private Button RefreshLibraryButton = null!;
    private Button OpenCurrentExportButton = null!;
    private TextBlock DatasetSummaryLabel = null!;
    private TextBlock DatasetScopeLabel = null!;
    private TextBlock DatasetWarningsLabel = null!;
    private ScrollViewer RowsScroll = null!;
    private Grid RowsGrid = null!;
    private Button PreviousPageButton = null!;
    private TextBlock PageLabel = null!;
    private Button NextPageButton = null!;
    private TextBlock ContractReviewLabel = null!;
    private Button ReviewContractsButton = null!;
    private Button ChooseLegacyFuturesButton = null!;
    private TextBox ContractPresetNameInput = null!;
    private Button CreateContractPresetButton = null!;
    private Button OpenCreatedPresetButton = null!;
    private Border ContractConversionCard = null!;
    private Button ReviewParametersButton = null!;
    private Button OpenParameterPresetButton = null!;
    private Border ParameterConversionCard = null!;
    private Border DailyConversionCard = null!;
    private Button OpenDailyMarketsButton = null!;
    private Border AccountsConversionCard = null!;
    private Button OpenAccountsHistoryButton = null!;
    private Border TradesConversionCard = null!;
    private Button OpenTradesHistoryButton = null!;
    private TextBlock StatusLabel = null!;
    private Button ImportCopyButton = null!;
    private Button ExportLegacyButton = null!;
    private Button CancelLegacyButton = null!;

    private void InitializeComponent()
    {
        PopulateLayout(null!, this);
        var scope = NameScope.GetNameScope(this)!;
        FamilySelector = scope.Find<ComboBox>("FamilySelector")!;
        OpenLegacyButton = scope.Find<Button>("OpenLegacyButton")!;
        LibrarySelector = scope.Find<ComboBox>("LibrarySelector")!;
        OpenCopyButton = scope.Find<Button>("OpenCopyButton")!;
        RefreshLibraryButton = scope.Find<Button>("RefreshLibraryButton")!;
        OpenCurrentExportButton = scope.Find<Button>("OpenCurrentExportButton")!;
        DatasetSummaryLabel = scope.Find<TextBlock>("DatasetSummaryLabel")!;
        DatasetScopeLabel = scope.Find<TextBlock>("DatasetScopeLabel")!;
        DatasetWarningsLabel = scope.Find<TextBlock>("DatasetWarningsLabel")!;
        RowsScroll = scope.Find<ScrollViewer>("RowsScroll")!;
        RowsGrid = scope.Find<Grid>("RowsGrid")!;
        PreviousPageButton = scope.Find<Button>("PreviousPageButton")!;
        PageLabel = scope.Find<TextBlock>("PageLabel")!;
        NextPageButton = scope.Find<Button>("NextPageButton")!;
        ContractReviewLabel = scope.Find<TextBlock>("ContractReviewLabel")!;
        ReviewContractsButton = scope.Find<Button>("ReviewContractsButton")!;
        ChooseLegacyFuturesButton = scope.Find<Button>("ChooseLegacyFuturesButton")!;
        ContractPresetNameInput = scope.Find<TextBox>("ContractPresetNameInput")!;
        CreateContractPresetButton = scope.Find<Button>("CreateContractPresetButton")!;
        OpenCreatedPresetButton = scope.Find<Button>("OpenCreatedPresetButton")!;
        ContractConversionCard = scope.Find<Border>("ContractConversionCard")!;
        ReviewParametersButton = scope.Find<Button>("ReviewParametersButton")!;
        OpenParameterPresetButton = scope.Find<Button>("OpenParameterPresetButton")!;
        ParameterConversionCard = scope.Find<Border>("ParameterConversionCard")!;
        DailyConversionCard = scope.Find<Border>("DailyConversionCard")!;
        OpenDailyMarketsButton = scope.Find<Button>("OpenDailyMarketsButton")!;
        AccountsConversionCard = scope.Find<Border>("AccountsConversionCard")!;
        OpenAccountsHistoryButton = scope.Find<Button>("OpenAccountsHistoryButton")!;
        TradesConversionCard = scope.Find<Border>("TradesConversionCard")!;
        OpenTradesHistoryButton = scope.Find<Button>("OpenTradesHistoryButton")!;
        StatusLabel = scope.Find<TextBlock>("StatusLabel")!;
        ImportCopyButton = scope.Find<Button>("ImportCopyButton")!;
        ExportLegacyButton = scope.Find<Button>("ExportLegacyButton")!;
        CancelLegacyButton = scope.Find<Button>("CancelLegacyButton")!;
    }
}
