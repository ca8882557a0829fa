using System.Threading;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Platform.Storage; namespace TALRIVO.Desktop;public interface IWorkstationBackupFilePicker{Task<string?>ChooseDestinationParentAsync(CancellationToken token);Task<string?>ChooseManifestAsync(CancellationToken token);}
