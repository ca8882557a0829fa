/*
 * Builds the settings view's preset and list visuals in code rather than markup. A horizontal wrap
 * panel lays out preset buttons in fixed slots. Each button shows its item's label and three
 * colour bars, and applies that item as a preset. Plain text blocks show an item's Id or Name.
 */
using System;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Markup.Xaml;
using TALRIVO.Desktop; namespace TALRIVO.Desktop.Controls; public partial class WorkspaceSettingsView:UserControl
{
private static class Templates
{
/// <summary>
/// Template priority lets a local value set on the panel override these sizes. The 142×62 slots
/// hold 134×54 buttons, leaving 8 px between neighbours.
/// </summary>
public static object BuildPresetsPanel(IServiceProvider a){var panel=new WrapPanel();panel.SetValue(Avalonia.Controls.WrapPanel.OrientationProperty,Avalonia.Layout.Orientation.Horizontal,BindingPriority.Template);panel.SetValue(Avalonia.Controls.WrapPanel.ItemWidthProperty,142.0,BindingPriority.Template);panel.SetValue(Avalonia.Controls.WrapPanel.ItemHeightProperty,62.0,BindingPriority.Template);return panel;}
/// <summary>
/// The command resolves through the element named SettingsRoot, so it reaches the view's own data
/// context. The path-less parameter binding passes the clicked preset item itself.
/// </summary>
public static object BuildPresetButton(IServiceProvider a) => new Button{Classes={"settings-tab"},Width=134,Height=54,[!Button.CommandProperty]=new ReflectionBinding("#SettingsRoot.DataContext.ApplyAppearancePresetCommand"),[!Button.CommandParameterProperty]=new ReflectionBinding(),Content=new StackPanel{Spacing=6,Children={new TextBlock{[!TextBlock.TextProperty]=new ReflectionBinding("Label"),HorizontalAlignment=Avalonia.Layout.HorizontalAlignment.Center,FontWeight=Avalonia.Media.FontWeight.SemiBold},new StackPanel{Orientation=Avalonia.Layout.Orientation.Horizontal,Spacing=4,HorizontalAlignment=Avalonia.Layout.HorizontalAlignment.Center,Children={new Border{Width=20,Height=5,CornerRadius=new Avalonia.CornerRadius(3),[!Border.BackgroundProperty]=new ReflectionBinding("AccentBrush")},new Border{Width=20,Height=5,CornerRadius=new Avalonia.CornerRadius(3),[!Border.BackgroundProperty]=new ReflectionBinding("PositiveBrush")},new Border{Width=20,Height=5,CornerRadius=new Avalonia.CornerRadius(3),[!Border.BackgroundProperty]=new ReflectionBinding("NegativeBrush")}}}}}};public static object BuildIdText(IServiceProvider a) => new TextBlock{[!TextBlock.TextProperty]=new ReflectionBinding("Id")};public static object BuildNameText(IServiceProvider a) => new TextBlock{[!TextBlock.TextProperty]=new ReflectionBinding("Name")};}}
