/*
 * Supplies UI strings for the current language from two built-in tables, Dutch and English,
 * through one shared instance. Every lookup goes through the indexer. It tries the current
 * language's table, then English, then returns the key itself, so a missing entry shows its id
 * instead of throwing. Setting Language raises a single change notification for the indexer. That
 * makes WPF bindings on Instance[...] re-evaluate every text at once.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace AtlasPDFInstaller;

public sealed class LocalizationManager : INotifyPropertyChanged
{
    /// <summary>
    /// Bindings and code read this one instance, so a language change made through it reaches every
    /// consumer.
    /// </summary>
    public static LocalizationManager Instance { get; } = new();

    /// <summary>
    /// Starts as Dutch; a language code with no table makes every lookup fall through to English.
    /// </summary>
    private string _language = "nl";
    /// <summary>
    /// Raised only with the name "Item[]"; no separate notification is raised for Language itself.
    /// </summary>
    public event PropertyChangedEventHandler? PropertyChanged;

    private void RaiseAllChanged()
    {
        // "Item[]" is the property name WPF uses for an indexer, so bindings on any key refresh
        // together.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[]"));
    }

    public string Language
    {
        get => _language;
        set
        {
            // The comparison is ordinal and case-sensitive: "NL" counts as a change, raises a
            // refresh, and then finds no table, so all text falls back to English.
            if (_language == value)
                return;
            _language = value;
            RaiseAllChanged();
        }
    }

    public string this[string key]
    {
        get
        {
            // Example: with Language "nl" and key "Nav_Next" the Dutch table answers. With
            // Language "fr" the same key comes from the English table. A key in neither table,
            // such as "Foo", is returned unchanged as "Foo".
            if (_strings.TryGetValue(_language, out var table) && table.TryGetValue(key, out var text))
                return text;
            // When the current language is already English, this repeats the first lookup and can
            // only succeed where that one did.
            if (_strings.TryGetValue("en", out var fallback) && fallback.TryGetValue(key, out var fallbackText))
                return fallbackText;
            return key;
        }
    }

    /// <summary>
    /// The outer key is a language code and the inner key a string id. Both tables define the same
    /// set of ids. Entries containing {0}, such as Installing_ComponentStep, are format strings
    /// taking one argument. Installing_Failed ends in a space so that text can follow it.
    /// </summary>
    private static readonly Dictionary<string, Dictionary<string, string>> _strings = new()
    {
        ["nl"] = new()
        {
            ["Window_Title"] = "Atlas PDF Reader — Installatie",
            ["Step_Welcome"] = "Welkom",
            ["Step_Location"] = "Locatie",
            ["Step_Installing"] = "Installeren",
            ["Step_Finished"] = "Voltooid",
            ["Welcome_Subtitle"] = "WELKOM BIJ",
            ["Welcome_Description"] = "De snelste, mooiste PDF-lezer voor Windows. Annoteer, teken, vergelijk en bewerk PDF-bestanden — volledig offline.",
            ["Welcome_ContinueFree"] = "Gratis gebruiken",
            ["Welcome_HasAccount"] = "Ik heb al een account",
            ["Welcome_License"] = "Door door te gaan ga je akkoord met de licentieovereenkomst.",
            ["Location_Title"] = "Kies installatie locatie",
            ["Location_Subtitle"] = "Kies waar Atlas PDF Reader moet worden geïnstalleerd.",
            ["Location_PathLabel"] = "Installatiepad",
            ["Location_Change"] = "Wijzigen",
            ["Location_Options"] = "OPTIES",
            ["Location_DesktopShortcut"] = "Desktop snelkoppeling maken",
            ["Location_StartMenu"] = "Startmenu snelkoppeling maken",
            ["Location_DefaultReader"] = "Atlas toevoegen als PDF-optie en Windows-keuze openen",
            ["Location_RequiredSpace"] = "Vereiste ruimte",
            ["Location_Available"] = "Beschikbaar",
            ["Location_InsufficientSpace"] = "Onvoldoende schijfruimte op dit station. Kies een ander pad.",
            ["Nav_Back"] = "← Terug",
            ["Nav_Next"] = "Volgende →",
            ["Installing_Title"] = "Atlas wordt geïnstalleerd",
            ["Installing_Subtitle"] = "Even geduld, dit duurt maar even…",
            ["Installing_Preparing"] = "Voorbereiden…",
            ["Installing_DontClose"] = "Sluit dit venster niet tijdens de installatie.",
            ["Installing_Failed"] = "Installatie mislukt: ",
            ["Installing_Completed"] = "Installatie voltooid!",
            ["Installing_ComponentStep"] = "{0} installeren…",
            ["Installing_FileAssoc"] = "Bestandsassociaties",
            ["Finished_Title"] = "Atlas PDF Reader is gereed!",
            ["Finished_Launch"] = "Atlas direct starten",
            ["Finished_DiscoverPro"] = "Ontdek Atlas Pro",
            ["Finished_AccountReminder"] = "Log in met je account na het starten van Atlas.",
            ["Finished_Finish"] = "Voltooien",
            ["Finished_DescNew"] = "Installatie geslaagd. Atlas PDF Reader is beschikbaar op je apparaat en klaar voor gebruik.",
            ["Finished_DescExisting"] = "Installatie geslaagd. Start Atlas en log in met je bestaande account — je licentie wordt automatisch herkend."
        },
        ["en"] = new()
        {
            ["Window_Title"] = "Atlas PDF Reader — Setup",
            ["Step_Welcome"] = "Welcome",
            ["Step_Location"] = "Location",
            ["Step_Installing"] = "Installing",
            ["Step_Finished"] = "Finished",
            ["Welcome_Subtitle"] = "WELCOME TO",
            ["Welcome_Description"] = "The fastest, most beautiful PDF reader for Windows. Annotate, draw, compare and edit PDF files — fully offline.",
            ["Welcome_ContinueFree"] = "Use for free",
            ["Welcome_HasAccount"] = "I already have an account",
            ["Welcome_License"] = "By continuing you agree to the license agreement.",
            ["Location_Title"] = "Choose installation location",
            ["Location_Subtitle"] = "Choose where Atlas PDF Reader should be installed.",
            ["Location_PathLabel"] = "Installation path",
            ["Location_Change"] = "Change",
            ["Location_Options"] = "OPTIONS",
            ["Location_DesktopShortcut"] = "Create desktop shortcut",
            ["Location_StartMenu"] = "Create Start Menu shortcut",
            ["Location_DefaultReader"] = "Add Atlas as a PDF option and open Windows selection",
            ["Location_RequiredSpace"] = "Required space",
            ["Location_Available"] = "Available",
            ["Location_InsufficientSpace"] = "Insufficient disk space on this drive. Choose a different path.",
            ["Nav_Back"] = "← Back",
            ["Nav_Next"] = "Next →",
            ["Installing_Title"] = "Installing Atlas",
            ["Installing_Subtitle"] = "Please wait, this won't take long…",
            ["Installing_Preparing"] = "Preparing…",
            ["Installing_DontClose"] = "Do not close this window during installation.",
            ["Installing_Failed"] = "Installation failed: ",
            ["Installing_Completed"] = "Installation complete!",
            ["Installing_ComponentStep"] = "Installing {0}…",
            ["Installing_FileAssoc"] = "File Associations",
            ["Finished_Title"] = "Atlas PDF Reader is ready!",
            ["Finished_Launch"] = "Launch Atlas now",
            ["Finished_DiscoverPro"] = "Discover Atlas Pro",
            ["Finished_AccountReminder"] = "Log in with your account after starting Atlas.",
            ["Finished_Finish"] = "Finish",
            ["Finished_DescNew"] = "Installation successful. Atlas PDF Reader is available on your device and ready to use.",
            ["Finished_DescExisting"] = "Installation successful. Start Atlas and log in with your existing account — your license will be recognized automatically."
        }
    };
}
