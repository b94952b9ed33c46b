/*
 * Runs the SNMP query form. It switches the credential fields between v2c and v3. On Get it
 * validates the view model, builds a request from the bound values and the unbound password boxes,
 * awaits the poller and raises the result. The view model is the instance declared in the
 * control's resources and used as the panel's DataContext, so code and bindings share it. Each
 * valid click raises LoadingStarted, SnmpDataResponse and LoadingStopped, in that order.
 */
using System.Windows.Controls;
using System.Windows;
using Renlaza.MibBrowser.SnmpDiscovery;
using Renlaza.MibBrowser.UI.Components.ViewModels;
using System;
using System.Collections.Generic;

namespace Renlaza.MibBrowser.UI.Components;

public partial class SnmpFormControl : UserControl
{
    private ISnmpPoller SnmpPoller { get; }
    public event EventHandler? LoadingStarted;
    public event EventHandler? LoadingStopped;
    public event EventHandler<List<SnmpItem>>? SnmpDataResponse;

    public SnmpFormControl()
    {
        InitializeComponent();
        // The poller is resolved once per control, and the constructor throws if it cannot be
        // resolved.
        SnmpPoller = ServiceLocator.GetService<ISnmpPoller>() ?? throw new Exception("dependency could not be resolved");
    }

    public void OnStartLoading()
    {
        LoadingStarted?.Invoke(this, EventArgs.Empty);
    }

    public void OnStopLoading()
    {
        LoadingStopped?.Invoke(this, EventArgs.Empty);
    }

    private void OnSnmpDataResponse(List<SnmpItem> snmpItems)
    {
        SnmpDataResponse?.Invoke(this, snmpItems);
    }

    private void SnmpVersionComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // The markup's SelectedIndex of 0 raises this event before the control is loaded, and
        // skipping it keeps the v2c layout the markup already sets.
        if (this.IsLoaded)
        {
            var cmb = SnmpVersionComboBox.SelectedItem as ComboBoxItem;
            if (cmb is not null)
            {
                var snmpVersion = cmb.Tag.ToString();

                if (snmpVersion is "Two")
                {
                    SnmpUserLabel.Text = "Community";
                    SnmpV3Panel.IsEnabled = false;
                }
                else if (snmpVersion is "Three")
                {
                    SnmpV3Panel.IsEnabled = true;
                    SnmpUserLabel.Text = "SNMP User";
                }
                //clean the text box to avoid a bad request
                SnmpUserTextBox.Text = string.Empty;
                // The password boxes have no binding, so they are emptied directly.
                AuthenticationPassword.Password = string.Empty;
                EncryptionPassword.Password = string.Empty;
                ContextTextBox.Text = string.Empty;
            }
        }
    }

    public void SetOidTextBoxValue(string? value)
    {
        if (!string.IsNullOrEmpty(value))
        {
            OidTextBox.Text = value;
        }
    }

    private async void OnGetButtonClick(object sender, RoutedEventArgs e)
    {
        var viewModel = (SnmpFormViewModel)FindResource("SnmpFormViewModel");

        viewModel.ValidateAllProperties();

        List<SnmpItem> data = new();

        // If any validation error is present, nothing is sent and no event is raised, and the
        // messages show through the bindings.
        if (!viewModel.HasErrors)
        {
            OnStartLoading();

            try
            {
                var discoveryModel = GetFormData(viewModel);

                data = await SnmpPoller.GetSnmpResponse(discoveryModel);
            }
            finally
            {
                // Because this runs in finally, listeners always get a list, which is empty if the
                // poll threw, and loading always stops; the exception still leaves the handler
                // afterwards.
                OnSnmpDataResponse(data);

                OnStopLoading();
            }
        }
    }

    private DiscoveryModel GetFormData(SnmpFormViewModel viewModel)
    {
        // An empty port box leaves Port null, which becomes 161 here. The version is the selected
        // item's Tag, "Two" or "Three". Both the community and the user come from the same text
        // box, which is relabelled for v3.
        DiscoveryModel discoveryModel = new()
        {
            DeviceIP = viewModel.DeviceIP ?? string.Empty,
            Port = viewModel.Port ?? 161,
            SnmpVersion = (SnmpVersionComboBox?.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? string.Empty,
            Community = viewModel.Community!,
            AuthenticationUser = viewModel.Community!,
            Oid = viewModel.Oid!
        };

        // The v3 fields are copied only while the v3 panel is enabled, that is, when v3 is
        // selected, and the passwords are read straight from the PasswordBox controls.
        if (SnmpV3Panel is not null && SnmpV3Panel.IsEnabled is true)
        {
            discoveryModel.AuthenticationProtocol = viewModel.AuthenticationProtocol;
            discoveryModel.Password = SnmpV3Panel?.IsEnabled is true ? AuthenticationPassword.Password ?? string.Empty : string.Empty;
            discoveryModel.EncryptionProtocol = viewModel.EncryptionProtocol;
            discoveryModel.EncryptionKey = SnmpV3Panel?.IsEnabled is true ? EncryptionPassword?.Password ?? string.Empty : string.Empty;
            discoveryModel.Context = viewModel.Context!;
        }

        return discoveryModel;
    }
}
