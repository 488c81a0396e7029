/*
 * Callback contract letting a device list report its module-and-device selection and ask its owner
 * to enable an axis.
 */
namespace editor
{
    public interface DeviceListDelegate
    {
        //-------------------------------------------------------------------------
        void deviceListSelectionDidChange(Module module, Device device);

        //-------------------------------------------------------------------------
        void deviceListEnableAxis(int axis);
    }
}
