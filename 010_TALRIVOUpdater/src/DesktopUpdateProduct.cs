/*
 * Enumerates the two desktop update products: Trading and Collector.
 */
namespace TALRIVO.Updater;

public enum DesktopUpdateProduct
{
    Trading,
    Collector,
}
