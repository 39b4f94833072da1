namespace ZenvaVex.Properties {
    
    
    // Deze klasse maakt gebeurtenishandelaars beschikbaar voor de volgende instellingen:
    // 
    // - De gebeurtenis Changing voor het toevoegen van aangepaste waarde controle voordat
    //   de waarde is veranderd.
    // 
    // - De gebeurtenis Changed voor het diepgaand gebruik van instellingen die
    //   worden gecentraliseerd.
    // 
    // - De gebeurtenis SettingsLoaded die wordt gebruikt voor het vernieuwen van de waarden van abstracte
    //   eigenschappen, omdat deze elke keer dat de toepassing opstart op de waarden
    //   worden vastgelegd in de configuratie.
    //
    // - De gebeurtenis SettingsSaving wordt gebruikt voor het uitvoeren van vastlegging
    //   van de waarden van abstracte menu-eigenschappen, en subklassen
    //   die ervoor kunnen zorgen dat het opslaan voortgang klaar wordt gemaakt.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "15.7.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        public Settings() {
        }
        
        private void SettingChangingEventHandler(object sender, System.Configuration.SettingChangingEventArgs e) {
        }
        
        private void SettingsSavingEventHandler(object sender, System.ComponentModel.CancelEventArgs e) {
        }
    }
}
