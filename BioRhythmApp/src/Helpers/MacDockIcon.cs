/*
 * Sets the macOS Dock icon at runtime from image bytes by calling the Objective-C runtime directly
 * through libobjc. TrySetDockIcon writes the bytes to a temporary file and wraps the file's path
 * in an NSString through CreateNSString. It then loads an NSImage from that file and passes it to
 * the shared NSApplication. Any failure ends the attempt without raising an exception. The finally
 * block releases the Objective-C objects it created and deletes the temporary file.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace BioRhythmApp.Helpers;

internal static class MacDockIcon
{
    [DllImport("/usr/lib/libobjc.dylib", EntryPoint = "objc_getClass", ExactSpelling = true)]
    private static extern nint objc_getClass(string name);

    [DllImport("/usr/lib/libobjc.dylib", EntryPoint = "sel_registerName", ExactSpelling = true)]
    private static extern nint sel_registerName(string name);

    /// <summary>
    /// objc_msgSend has no fixed prototype, so it is bound several times with different signatures,
    /// and each binding must match the argument and return types of the selector sent through it.
    /// </summary>
    [DllImport("/usr/lib/libobjc.dylib", EntryPoint = "objc_msgSend", ExactSpelling = true)]
    private static extern nint objc_msgSend(nint receiver, nint selector);

    [DllImport("/usr/lib/libobjc.dylib", EntryPoint = "objc_msgSend", ExactSpelling = true)]
    private static extern nint objc_msgSend_IntPtr(nint receiver, nint selector, nint arg1);

    [DllImport("/usr/lib/libobjc.dylib", EntryPoint = "objc_msgSend", ExactSpelling = true)]
    private static extern void objc_msgSend_Void(nint receiver, nint selector);

    [DllImport("/usr/lib/libobjc.dylib", EntryPoint = "objc_msgSend", ExactSpelling = true)]
    private static extern void objc_msgSend_Void_IntPtr(nint receiver, nint selector, nint arg1);

    public static void TrySetDockIcon(byte[] iconBytes)
    {
        // Non-macOS platforms and empty input return before any file write or native call.
        if (!OperatingSystem.IsMacOS() || iconBytes.Length == 0)
        {
            return;
        }

        string? tempIconPath = null;
        var nsPath = IntPtr.Zero;
        var image = IntPtr.Zero;
        // releaseSelector stays zero until the NSString exists, so the finally block skips both
        // release calls if an early step fails.
        var releaseSelector = IntPtr.Zero;

        try
        {
            // The same path is used on every call, so each call overwrites the previous file.
            tempIconPath = Path.Combine(Path.GetTempPath(), "BioRhythmAppDockIcon.png");
            File.WriteAllBytes(tempIconPath, iconBytes);

            nsPath = CreateNSString(tempIconPath);
            if (nsPath == IntPtr.Zero)
            {
                return;
            }

            releaseSelector = sel_registerName("release");

            var imageClass = objc_getClass("NSImage");
            if (imageClass == IntPtr.Zero)
            {
                return;
            }

            var allocSelector = sel_registerName("alloc");
            var initSelector = sel_registerName("initWithContentsOfFile:");
            var imageAlloc = objc_msgSend(imageClass, allocSelector);
            // The alloc-then-init pair gives this method an owned reference, which the finally
            // block releases; a nil result means the file could not be loaded as an image.
            image = objc_msgSend_IntPtr(imageAlloc, initSelector, nsPath);

            if (image == IntPtr.Zero)
            {
                return;
            }

            var applicationClass = objc_getClass("NSApplication");
            if (applicationClass == IntPtr.Zero)
            {
                return;
            }

            var sharedApplicationSelector = sel_registerName("sharedApplication");
            var setApplicationIconImageSelector = sel_registerName("setApplicationIconImage:");
            var application = objc_msgSend(applicationClass, sharedApplicationSelector);
            if (application != IntPtr.Zero)
            {
                objc_msgSend_Void_IntPtr(application, setApplicationIconImageSelector, image);
            }
        }
        catch
        {
            // Ignore dock icon failures so the app still launches normally.
        }
        finally
        {
            // Releasing here balances the alloc/init ownership; the application holds its own
            // reference to the icon image.
            if (image != IntPtr.Zero && releaseSelector != IntPtr.Zero)
            {
                objc_msgSend_Void(image, releaseSelector);
            }

            if (nsPath != IntPtr.Zero && releaseSelector != IntPtr.Zero)
            {
                objc_msgSend_Void(nsPath, releaseSelector);
            }

            if (tempIconPath is not null)
            {
                // Delete errors are swallowed so cleanup never throws out of the finally block.
                try
                {
                    File.Delete(tempIconPath);
                }
                catch
                {
                }
            }
        }
    }

    /// <summary>
    /// Returns an owned NSString built from value's UTF-8 bytes, or zero if the class lookup or
    /// alloc yields nil; the caller must release a nonzero result.
    /// </summary>
    private static IntPtr CreateNSString(string value)
    {
        var stringClass = objc_getClass("NSString");
        if (stringClass == IntPtr.Zero)
        {
            return IntPtr.Zero;
        }

        var allocSelector = sel_registerName("alloc");
        var initSelector = sel_registerName("initWithUTF8String:");
        var stringAlloc = objc_msgSend(stringClass, allocSelector);
        if (stringAlloc == IntPtr.Zero)
        {
            return IntPtr.Zero;
        }

        var result = IntPtr.Zero;
        var utf8Ptr = IntPtr.Zero;

        try
        {
            // initWithUTF8String: copies the NUL-terminated buffer, so the native memory can be
            // freed immediately afterwards.
            utf8Ptr = Marshal.StringToCoTaskMemUTF8(value);
            result = objc_msgSend_IntPtr(stringAlloc, initSelector, utf8Ptr);
        }
        finally
        {
            if (utf8Ptr != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(utf8Ptr);
            }
        }

        return result;
    }
}
