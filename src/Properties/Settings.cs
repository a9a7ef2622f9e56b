namespace EltaRia.Properties
{
    internal sealed partial class Settings
    {
        public Settings()
        {
            // Mono writes a setting that still holds its default as an empty value; assigning each one to
            // itself before saving makes it write the value.
            this.SettingsSaving += (sender, e) =>
            {
                foreach (System.Configuration.SettingsProperty property in this.Properties)
                {
                    this[property.Name] = this[property.Name];
                }
            };
        }
    }
}
