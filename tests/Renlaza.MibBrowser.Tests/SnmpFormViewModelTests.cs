/*
 * Tests that the form view model's Oid validation first reports an error and then withdraws it
 * once a valid OID is assigned, raising ErrorsChanged for Oid and clearing HasErrors.
 */
using Renlaza.MibBrowser.UI.Components.ViewModels;

namespace Renlaza.MibBrowser.Tests;

public class SnmpFormViewModelTests
{
    [Fact]
    public void SettingValidValueAfterError_ClearsShownError()
    {
        var form = new SnmpFormViewModel();
        var changed = new List<string?>();
        form.ErrorsChanged += (_, e) => changed.Add(e.PropertyName);

        form.Oid = "1.3.x";
        Assert.Equal(["invalid OID format"], form.GetErrors(nameof(SnmpFormViewModel.Oid)).Cast<string>());
        // Clearing here means the later check sees only the notifications raised by the valid
        // assignment, not the one from the invalid value.
        changed.Clear();
        form.Oid = "1.3.6.1";

        Assert.Equal([nameof(SnmpFormViewModel.Oid)], changed);
        Assert.Null(form.GetErrors(nameof(SnmpFormViewModel.Oid)));
        Assert.False(form.HasErrors);
    }
}
