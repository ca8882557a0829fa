/*
 * Declares one operation that opens a given Uri outside the application.
 */
using System;

namespace DorneRa.Desktop.Commercial;
internal interface IExternalUriLauncher
{
    void Open(Uri uri);
}
