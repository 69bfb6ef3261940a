/*
 * Runs the product activation window: it reports whether the product is activated, takes an
 * activation key, and opens the store page. updateText is the one place that rebuilds the status
 * text and switches controls from the state of the Registration singleton. The constructor,
 * Window_Loaded and every outcome of activateButton_Click call it, so the form always follows the
 * latest registration state. Activation has two steps: WebServiceUtil.activate sends the product
 * id, the typed key and reg.activationDetails() to a server and returns a string, which
 * reg.activateProduct then applies. Failures go to the log or to a message box.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Resources;
using System.Reflection;
using System.Windows.Input;


namespace Daldebex.Common
{
    /// <summary>
    /// Interaction logic for ActivationForm.xaml
    /// </summary>
    public partial class ActivationForm : Window
    {
       
        /// <summary>
        /// Shared registration object from getInstance. Every status decision, log entry and
        /// activation call goes through it, so the form keeps no activation state of its own.
        /// </summary>
        Registration reg = Registration.getInstance();

        public ActivationForm()
        {
            InitializeComponent();

            // Lookups use this embedded resource base name in the executing assembly; the title is
            // the localized activate-button text followed by a fixed product name.
            ResourceManager resourceManager = new ResourceManager("SmartConverterPro.Resources.Language", Assembly.GetExecutingAssembly());
            this.Title = resourceManager.GetString("activateButton.Text") + " Smart Converter Pro";

            bool registerHotKey = false;
            if (registerHotKey)
            {
                reg.log("Ctrl-S hot key successfully registered");
            }
            else
            {
                // We can't register a hot key.
                reg.log("Could not register Hotkey - there is probably a conflict. ");
            }

            updateText();
        }
        
       
        /// <summary>
        /// Used only while the server call runs. The two leading newlines push the message down in
        /// the label, and the font is set again because updateText uses size 14 where this uses 13.
        /// </summary>
        private void showStatus(String status)
        {
            txtStatus.Content = "";
            txtStatus.FontFamily = new FontFamily("Arial");
            txtStatus.FontSize = 13.0;
            txtStatus.HorizontalAlignment = HorizontalAlignment.Center;
            txtStatus.Content = "\n\n" + status;
        }

        // this method changes the look and feel of the form depending on whether we are in the
        // state of being able to activate or not
        public void updateText()
        {
            // lets clear it first just in case we end up having to break out or not having to do everything here.
            txtStatus.Content = "";
            
            groupBox1.Visibility = Visibility.Visible;
            btnPurchase.Visibility = Visibility.Visible;

            txtStatus.FontFamily = new FontFamily("Arial");
            txtStatus.FontSize = 14.0;
            txtStatus.HorizontalAlignment = HorizontalAlignment.Center;
            
            // Registered is checked before expired, so a registered copy shows the activated view
            // whatever isExpired returns; the last branch covers copies that are neither.
            if (reg.isRegistered())
            {
                // Setup a message informing that this copy is activated
                txtStatus.Content += "Your copy of ";
                txtStatus.Content += "Smart Converter Pro is activated.";
                txtStatus.Content += "\n\nName: " + reg.Customer.FullName + "\nEmail: " + reg.Customer.EmailAddress;

                // Once activated, the key box is cleared and both buttons are disabled, and the
                // key group and purchase button are hidden; the lines at the top of the method
                // make them visible again on the next refresh.
                btnPurchase.IsEnabled = false;
                activateButton.IsEnabled = false;
                textKey.Text = "";

                groupBox1.Visibility = Visibility.Hidden;
                btnPurchase.Visibility = Visibility.Hidden;
            }
            else if (reg.isExpired())
            {
                txtStatus.Content += "Your copy of ";
                txtStatus.Content += "Smart Converter Pro is NOT Activated.\n";
                
                txtStatus.Content += "Please enter your Activation Key below.";

                // If the activation is expired, then make the buttons sensitive
                btnPurchase.IsEnabled = true;
                activateButton.IsEnabled = true;
            }
            else
            {
                // Setup a message requesting activation
                ResourceManager resourceManager = new ResourceManager("SmartConverterPro.Resources.Language", Assembly.GetExecutingAssembly());
                
                // Unlike the expired branch, this text comes from the localized resources, with
                // the spacing and punctuation added here.
                txtStatus.Content += resourceManager.GetString("activationYourCopyOf.Text") + " ";
                txtStatus.Content += resourceManager.GetString("activationNotActivated.Text") + ".\n\n";
                txtStatus.Content += resourceManager.GetString("activationEnterKey.Text") + ".";

                // If the user is not activated, then make the buttons sensitive
                btnPurchase.IsEnabled = true;
                activateButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// Builds a plain-text message from the typed key, the offline activation details and the
        /// product id; nothing is built when the key box is empty.
        /// </summary>
        private void doOfflineActivation()
        {
            if (textKey.Text != null && textKey.Text.Length > 0)
            {
                String finalMessage = "The following details need to be sent to DaldeBex support for your offline activation.\r\n Please copy and paste into a new email and do not modify the contents.\r\n\r\n";
                finalMessage = finalMessage + "ACTIVATION_CODE = " + textKey.Text + "\r\n";

                String[] lines = reg.activationDetailsForOffline();
                String joined = null;
                // The detail lines are joined with no separator, so {"A","B"} gives "AB". joined
                // starts as null, which string concatenation treats as empty, so an empty array
                // prints nothing after the label.
                for (int i = 0; i < lines.Length; i++)
                {
                    joined += lines[i];
                }

                finalMessage = finalMessage + "ACTIVATION_DETAILS = " + joined + "\r\n";
                finalMessage = finalMessage + "PRODUCT_ID = " + BuildInfo.GetProductId() + "\r\n";
            }
        }

        /// <summary>
        /// Closes the activation window.
        /// </summary>
        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Actually performs authentication (upon clicking 'Activate'), and handles the error messages.
        /// </summary>
        private void activateButton_Click(object sender, RoutedEventArgs e)
        {
            String key = null;

            try
            {
                reg.log("Creating activation service");

                // The status is set before the server call so the label says what is happening.
                showStatus("Contacting Activation Server...");
                txtStatus.InvalidateVisual();

                reg.log("Calling activation service");

                WebServiceUtil service = new WebServiceUtil();

                // The returned string has two roles: after a server contact error it is the
                // message shown to the user, otherwise it is the key passed to reg.activateProduct
                // below.
                key = service.activate(reg.activationProductId(), textKey.Text, reg.activationDetails());

                // This path returns early, but the finally block still runs.
                if (service.getErrorContactingServer())
                {
                    MessageBox.Show(this, key);
                    updateText();
                    return;
                }

                reg.log("Activation service returned");
            }
            catch (Exception ex)
            {
                // Any exception is logged and the form is reset, but no message box is shown and
                // activateProduct is never reached.
                updateText();
                reg.log("Error With Activation", ex);
                return;
            }
            finally
            {
                // Runs on every exit from the try, including both early returns, so the cursor is
                // an arrow before any later step.
                Mouse.OverrideCursor = Cursors.Arrow;
            }

            // Both outcomes refresh the form. On failure the refresh comes first, so the status
            // text is restored behind the error box built from reg.getErrorMessage.
            if (reg.activateProduct(key))
            {
                updateText();
            }
            else
            {
                updateText();
                MessageBox.Show(this, reg.getErrorMessage(), "Activation Failed");
            }

        }

        private void btnPurchase_Click(object sender, RoutedEventArgs e)
        {
            String url = @DaldebexConstants.StoreURL;
            int productId = BuildInfo.GetProductId();
            // The product id is added with a leading "&", which fits only a StoreURL that already
            // has a query string; for example, id 7 adds "&product_id=7".
            url = url + "&product_id=" + productId;
            System.Diagnostics.Process.Start(url);
        }

        /// <summary>
        /// Refreshes again on load so the view matches the registration state when the window is
        /// shown.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            updateText();
        }
    }
}
