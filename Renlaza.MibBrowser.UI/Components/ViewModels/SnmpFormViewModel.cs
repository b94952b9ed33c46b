/*
 * Holds the form's values and checks them against their data-annotation attributes. It keeps the
 * messages for each property in a dictionary that WPF reads through INotifyDataErrorInfo.
 * Validated setters recheck on every change, and ValidateAllProperties runs the same check over
 * every public property before a request is sent. HasErrors is true while the latest check of any
 * property failed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;

namespace Renlaza.MibBrowser.UI.Components.ViewModels;

public class SnmpFormViewModel : INotifyPropertyChanged, INotifyDataErrorInfo
{
    private string PrivateDeviceIP = string.Empty;

    [Required(ErrorMessage = "Device IP is required")]
    [RegularExpression(@"^([0-9]{1,3}\.){3}[0-9]{1,3}$", ErrorMessage = "Invalid IP Address format")]
    public string? DeviceIP
    {
        get => PrivateDeviceIP;
        set
        {
            PrivateDeviceIP = value!;
            OnPropertyChanged(nameof(DeviceIP));
            ValidateProperty(value);
        }
    }

    private int? PrivateDevicePort;

    [Renlaza.MibBrowser.UI.Common.NullableRange(1, 65535)]
    public int? Port
    {
        get => PrivateDevicePort;
        set
        {
            PrivateDevicePort = value;
            OnPropertyChanged(nameof(Port));
            ValidateProperty(value);
        }
    }
    public string SnmpVersion { get; set; }
    public string? Community { get; set; }
    public string? AuthenticationUser { get; set; }
    public string AuthenticationProtocol { get; set; } = "MD5";
    public string? Password { get; set; }
    public string EncryptionProtocol { get; set; } = "DES";
    public string? EncryptionKey { get; set; }
    public string? Context { get; set; }

    private string? PrivateOid = string.Empty;

    [Required(ErrorMessage = "Oid is required")]
    [RegularExpression(@"^(\d+\.)*\d+$", ErrorMessage = "invalid OID format")]
    public string? Oid
    {
        get => PrivateOid;
        set
        {
            PrivateOid = value;
            OnPropertyChanged(nameof(Oid));
            ValidateProperty(value);
        }
    }

    public void ValidateAllProperties()
    {
        // Every public instance property is checked, and those without attributes simply produce
        // no errors.
        PropertyInfo[] properties = typeof(SnmpFormViewModel).GetProperties(BindingFlags.Public | BindingFlags.Instance);

        foreach (var property in properties)
        {
            var value = property.GetValue(this);
            ValidateProperty(value, property.Name);
        }
    }

    //Methods to notify changes
    public event PropertyChangedEventHandler? PropertyChanged;

    protected virtual void OnPropertyChanged(string? propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    //Methods to validate data annotations and Insert errors int the Errors collection
    readonly Dictionary<string, List<string>> Errors = new();
    public bool HasErrors => Errors.Any();

    public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

    /// <summary>
    /// When this is called from a setter, CallerMemberName supplies that property's name, so the
    /// value is checked against that property's attributes.
    /// </summary>
    private void ValidateProperty(object value, [System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
    {
        var validationContext = new ValidationContext(this) { MemberName = propertyName };
        var results = new List<ValidationResult>();
        Validator.TryValidateProperty(value, validationContext, results);//true if results is empty

        // The old entry is removed first so that a property which is now valid clears its errors,
        // and an entry is written back only when messages remain.
        if (Errors.ContainsKey(propertyName!))
        {
            Errors.Remove(propertyName!);
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }

        if (results.Count > 0)
        {
            Errors[propertyName!] = results.Select(r => r.ErrorMessage!).ToList();
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }

        OnPropertyChanged(nameof(HasErrors));
    }

    public IEnumerable GetErrors(string? propertyName)
    {
        // An empty name asks for errors on the whole object, and none are kept.
        if (string.IsNullOrEmpty(propertyName))
        {
            return Enumerable.Empty<string>();
        }

        return Errors.ContainsKey(propertyName) ? Errors[propertyName] : null!;
    }
}
