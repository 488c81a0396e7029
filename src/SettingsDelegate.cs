/*
 * Callback contract telling an owner when one setting changes and when the settings have loaded.
 */
namespace editor
{
    public interface SettingsDelegate
    {
        //--------------------------------------------------------------------------
        void settingDidChange(Setting setting);

        //--------------------------------------------------------------------------
        void settingsDidLoad();
    }
}
