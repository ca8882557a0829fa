using System.Text.Json;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Collections;
using Avalonia.Media;
using Avalonia.Threading;
using DorneRa.Domain;
using DorneRa.Desktop.Localization;
using DorneRa.Desktop.ViewModels;
using DorneRa.Application;
using DorneRa.Application.Commercial;
using DorneRa.Commercial;
using System.Net.Http.Json;
using System.IO.Compression;
using DorneRa.Application.Updates;
using DorneRa.Desktop.Trading;
using DorneRa.Desktop.Updates;
using DorneRa.Domain;
using DorneRa.IB.Session;

namespace DorneRa.Desktop;

public partial class MainWindow : Window
{
}
