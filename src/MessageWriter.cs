/*
 * Sends text to the running installer session: each method wraps the given handle, puts the
 * message in field 0 of a new one-field record, and passes it to ProcessMessage as an Info or
 * Error message.
 */
using static InstallShield.Interop.Msi;

namespace CustomAction
{
    public class MessageWriter
    {
        public void WriteInfo(int msiHandle, string message)
        {
            using (var install = CustomActionHandle(msiHandle))
            {
                // Because the usings are nested, the record is disposed before the handle wrapper.
                using (var record = new Record(1))
                {
                    record.SetString(0, message);
                    install.ProcessMessage(InstallMessage.Info, record);
                }
            }
        }

        public void WriteError(int msiHandle, string message)
        {
            using (var install = CustomActionHandle(msiHandle))
            {
                using (var record = new Record(1))
                {
                    record.SetString(0, message);
                    // This differs from WriteInfo only in passing InstallMessage.Error.
                    install.ProcessMessage(InstallMessage.Error, record);
                }
            }
        }
    }
}
