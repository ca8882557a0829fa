using System.Threading;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using TALRIVO.Persistence; namespace TALRIVO.Desktop;public interface ILegacyExchangeFilePicker{Task<string?>ChooseSourceAsync(LegacyExchangeFamily family,CancellationToken token);Task<string?>ChooseDestinationAsync(LegacyExchangeFamily family,CancellationToken token);}
