using Avalonia;
using Avalonia.Controls;
using TALRIVO.Application;
using TALRIVO.Application.Orders;
using TALRIVO.Application.Planning;
using TALRIVO.Desktop.ViewModels;
using TALRIVO.Domain;
using Avalonia.Layout;
using Avalonia.Media;

namespace TALRIVO.Desktop;

public partial class SessionDeskWindow : Window
{
}
