/*
 * Keeps a monitoring window in step with a live strategy by polling a snapshot callback every 500
 * ms on the UI thread. The timer runs only between Loaded and Closed. Each tick that finds the
 * window inactive fetches a snapshot and keeps it as the current one. It then rewrites the title,
 * the button caption, the log list and the comparison table from that snapshot. Force exit awaits
 * the supplied handler and then closes the window.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Media;
using Avalonia.Threading;
using TALRIVO.Application;
using TALRIVO.Domain.Analytics;

namespace TALRIVO.Desktop
{
    /// <summary>현재 살아 있는 전략 인스턴스 감시창. 포커스가 없을 때는 자체 타이머로 값만
    /// 갱신하고, 포커스가 있을 때는 자동 갱신을 멈춘다.</summary>
    public partial class StrategyObservationWindow : Window
    {
        /// <summary>
        /// Shared by every instance; each use builds a new grid whose text blocks bind by property
        /// name to the row's item.
        /// </summary>
        private static readonly FuncDataTemplate<object> observationRowTemplate =
            new((_, _) => BuildObservationRow());

        private readonly Func<StrategyObservationSnapshot?> snapshotSource;
        private readonly Func<Task> forceExit;
        private readonly DispatcherTimer timer = new() { Interval = TimeSpan.FromMilliseconds(500) };
        private StrategyObservationSnapshot? current;

        /// <summary>
        /// With this constructor the source and handler stay null and no timer events are wired, so
        /// the window shows only its markup.
        /// </summary>
        public StrategyObservationWindow()
        {
            InitializeComponent();
        }

        public StrategyObservationWindow(Func<StrategyObservationSnapshot?> source,
            Func<Task> exitHandler) : this()
        {
            snapshotSource = source;
            forceExit = exitHandler;
            Loaded += (_, _) => timer.Start();
            Closed += (_, _) => timer.Stop();
            timer.Tick += (_, _) => Update();
        }

        private void Update()
        {
            // 포커스가 있는 동안에는 목록을 건드리지 않는다 (입력 행이 바뀌지 않도록).
            if (IsActive) return;
            var snapshot = snapshotSource?.Invoke();
            // Stored before the null check, so a null snapshot makes OnForceExit do nothing while
            // the last shown values stay on screen.
            current = snapshot;
            if (snapshot == null) return;
            Title = $"TALRIVO Monitoring — {snapshot.Header}";
            ForceExitButton.Content = $"Close & Force {snapshot.InstrumentName}";
            // Each entry becomes one line: observed time, then group and entry number in brackets,
            // two spaces, then the summary.
            LogList.ItemsSource = snapshot.Log.Select(item =>
                $"[{item.ObservedAt:HH:mm:ss}][{item.Group}#{item.EntryNumber}]  {item.Summary}").ToList();
            RefreshComparison(snapshot);
        }

        /// <summary>작성 시점과 지금의 파라미터·결과 비교 표를 다시 채운다.</summary>
        private void RefreshComparison(StrategyObservationSnapshot snapshot)
        {
            var rows = StrategyEntryComparison.Compare(snapshot.Created,
                snapshot.Parameters, System.IO.Path.Combine(AppFiles.DataDirectory, "Strategy"),
                snapshot.CurrentResult);
            ParameterList.ItemsSource = rows.Select(row => new StrategyComparisonRowView(
                row.Key, row.Created ?? "—", row.Current ?? "—", row.Result ?? "").Display()).ToList();
            // The note stays empty when there are no rows; the build suffix is added only for a
            // non-empty version.
            ParameterNote.Text = rows.Count == 0 ? "" :
                $"created {snapshot.Created.CreatedAt:yyyy-MM-dd HH:mm:ss}"
                + (snapshot.Created.StrategyVersion is { Length: > 0 } version
                    ? $" · build {version}" : "");
        }

        private async void OnForceExit(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            if (current == null || forceExit == null) return;
            await forceExit();
            // Closing happens only after the exit handler's task completes.
            Close();
        }

        private static Grid BuildObservationRow()
        {
            // The first column takes the width left over after the fixed 85, 75 and 80 columns.
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,85,75,80"),
                ColumnSpacing = 8,
                Margin = new Thickness(0, 4, 0, 4)
            };
            grid.Children.Add(BoundText("Group", 0, true));
            grid.Children.Add(BoundText("Change", 1, true));
            grid.Children.Add(BoundText("Observed", 2, false));
            grid.Children.Add(BoundText("Direction", 3, false));
            return grid;
        }

        private static TextBlock BoundText(string path, int column, bool wrap)
        {
            var text = new TextBlock();
            // Column 0 is the grid default, so only later columns need setting.
            if (column > 0) Grid.SetColumn(text, column);
            text.Bind(TextBlock.TextProperty, new ReflectionBinding(path));
            if (wrap) text.TextWrapping = TextWrapping.Wrap;
            return text;
        }
    }
}
