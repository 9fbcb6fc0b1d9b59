using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Linq.Expressions;
using System.Text.RegularExpressions;

namespace Obvilin.Client.Wpf.UserControls
{
  #region LogonTypeViewModel

  /// <summary>
  /// Datenmodell von einem Logontyp in der Auswahlliste
  /// </summary>
  public class LogonTypeViewModel
  {
    // Felder
    private string _name;
    private int _id;
    private bool _isSelected;

    #region Eigenschaften

    /// <summary>
    /// Anzeigename des Logontyps
    /// </summary>
    public string Name
    {
      get { return _name; }
      set { _name = value; }
    }

    /// <summary>
    /// ID des Logontyps
    /// </summary>
    public int ID
    {
      get { return _id; }
      set { _id = value; }
    }

    public bool IsSelected
    {
      get
      {
        return _isSelected;
      }
      set
      {
        _isSelected = value;
      }
    }

    #endregion

    private static Dictionary<int, string> _allowedTypes = new Dictionary<int, string>
    {
      { 2, (string)(ResourcesLangTagExtension)ObvilinClientResources.LogonInteractive_TypeID },
      { 3, (string)(ResourcesLangTagExtension)ObvilinClientResources.LogonNetwork_TypeID },
      { 4, (string)(ResourcesLangTagExtension)ObvilinClientResources.LogonBatch_TypeID },
      { 5, (string)(ResourcesLangTagExtension)ObvilinClientResources.LogonService_TypeID },
      { 7, (string)(ResourcesLangTagExtension)ObvilinClientResources.LogonUnlock_TypeID },
      { 8, (string)(ResourcesLangTagExtension)ObvilinClientResources.LogonNetworkCleartext_TypeID },
      { 9, (string)(ResourcesLangTagExtension)ObvilinClientResources.LogonNewCredentials_TypeID },
      { 10, (string)(ResourcesLangTagExtension)ObvilinClientResources.LogonRemoteInteractive_TypeID },
      { 11, (string)(ResourcesLangTagExtension)ObvilinClientResources.LogonCachedInteractive_TypeID }
    };

    /// <summary>
    /// Each access builds new instances with nothing selected, so callers never share selection
    /// state through this property.
    /// </summary>
    public static IEnumerable<LogonTypeViewModel> AllowedLogonTypes
      => _allowedTypes.Select(item => new LogonTypeViewModel { ID = item.Key, Name = item.Value, IsSelected = false });

    /// <summary>
    /// Wählt LogonTypen anhand einer mit Kommata getrennten Liste aus der Mengen in der Ansicht aus
    /// </summary>
    /// <param name="logonTypes">Logontypenliste als String (Zahlen getrennt von Kommazeichen)</param>
    /// <returns>Alle verfügbaren LogonTypen mit ausgewählten Typen</returns>
    public static LogonTypeViewModel[] GetTypesFromString(string logonTypes)
    {
      // Materialized once so that the IsSelected changes below land on the returned objects;
      // re-enumerating the lazy query would create fresh, unselected ones.
      var allTypes = AllowedLogonTypes.ToArray();

      // Null, empty or whitespace-only input selects every type.
      if (!string.IsNullOrWhiteSpace(logonTypes))
      {
        // Alle Zeichen außer den Zahlen und Trennzeichen löschen
        string[] ids = Regex.Replace(logonTypes, @"[^\d,]", string.Empty).Split(',').Distinct().ToArray();

        // Empty pieces, for example from a trailing comma, and IDs not in the table fail this
        // check and are ignored. For example, "2, 6,10," selects only 2 and 10.
        foreach (string id in ids)
        {
          int typeID;
          // Single cannot throw here because dictionary keys are unique and the ID was just
          // checked against them.
          if (int.TryParse(id, out typeID) && _allowedTypes.Keys.Contains(typeID))
            // Gültiges Element anhaken
            allTypes.Single(l => l.ID == typeID).IsSelected = true;
        }
      }
      else
      {
        // Alle auswählen
        foreach (LogonTypeViewModel type in allTypes)
          type.IsSelected = true;
      }

      return allTypes;
    }

    /// <summary>
    /// Gibt einen string mit ausgewählten LogonTypen aus (IDs, getrennt mit Komma)
    /// </summary>
    /// <param name="models">Logontypen-Viewmodels</param>
    /// <returns>Zahlenbasierende LogonTypen-Textliste</returns>
    public static string GetDataStringFromTypes(IEnumerable<LogonTypeViewModel> models)
    {
      // IDs der ausgewählten Modelle erfassen
      StringBuilder builder = new StringBuilder();
      foreach (LogonTypeViewModel viewModel in models)
        if (viewModel.IsSelected)
          builder.Append(viewModel.ID.ToString() + ",");

      // Every ID keeps a trailing comma, so 2 and 10 give "2,10,". With nothing selected this is
      // empty, which GetTypesFromString reads back as all types selected.
      return builder.ToString();
    }
  }
  #endregion
}
