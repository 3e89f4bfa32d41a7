/*
 * Checks the Addin ribbon. GetCustomUI's markup may only use ids that are values of Constants
 * fields, and callback names that are public instance methods of Addin. The test also covers how
 * getVisible, GetGroupVisible and GetEnabled answer for a user who is signed out, signed in,
 * pending activation, or under another client type. All of these rules read the static
 * Configurator. The constructor therefore first records clientType and five config fields, and
 * then fixes a baseline: a BELLERO client with activation, unauthenticated use and sync mode off,
 * and the full ribbon on. Dispose writes the recorded values back.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using BELLERO.Client;
using BELLERO.Client.Common;
using NetOffice.OfficeApi;
using Xunit;

namespace BELLERO.Tests
{
    /// <summary>
    /// The add-in's ribbon: its markup and the enable/visible rules of Addin for a signed-in and a
    /// signed-out user. Each test sets the client type, activation and sign-in itself and puts
    /// the previous values back.
    /// </summary>
    [Collection("BELLERO config")]
    public class AddinRibbonTests : IDisposable
    {
        private readonly CommonUtil.ClientInstance savedClientType;
        private readonly string savedId;
        private readonly bool savedActivation, savedUnauth, savedFullRibbon, savedSyncAddin;
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own Addin and its own
        /// saved values.
        /// </summary>
        private readonly Addin addin = new Addin();

        public AddinRibbonTests()
        {
            // Ensure fails early if the config paths do not lie under the test folder, before any
            // config value is read.
            CommonTestHome.Ensure();
            savedClientType = Configurator.clientType;
            savedId = Configurator.config.id;
            savedActivation = Configurator.config.activation;
            savedUnauth = Configurator.config.enableUnauthentication;
            savedFullRibbon = Configurator.config.fullRibbonEnabled;
            savedSyncAddin = Configurator.config.syncAddin;

            Configurator.clientType = CommonUtil.ClientInstance.BELLERO;
            Configurator.config.activation = false;
            Configurator.config.enableUnauthentication = false;
            Configurator.config.fullRibbonEnabled = true;
            Configurator.config.syncAddin = false;
        }

        public void Dispose()
        {
            Configurator.clientType = savedClientType;
            Configurator.config.id = savedId;
            Configurator.config.activation = savedActivation;
            Configurator.config.enableUnauthentication = savedUnauth;
            Configurator.config.fullRibbonEnabled = savedFullRibbon;
            Configurator.config.syncAddin = savedSyncAddin;
        }

        /// <summary>
        /// Each callback is given a control carrying only the id under test, as the ribbon would
        /// pass it.
        /// </summary>
        private static IRibbonControl C(string id)
        {
            return new IRibbonControl(id);
        }

        [Fact]
        public void GetCustomUI_returns_the_embedded_ribbon_whose_ids_and_callbacks_exist()
        {
            // The argument is the ribbon id for an Excel workbook.
            XDocument doc = XDocument.Parse(addin.GetCustomUI("Microsoft.Excel.Workbook"));
            // Reads the value of every public field of Constants; fields that are not strings
            // become null and never match an id.
            string[] constants = typeof(Constants).GetFields().Select(f => f.GetValue(null) as string).ToArray();
            string[] callbackAttributes = { "onLoad", "loadImage", "getLabel", "getScreentip", "getSupertip", "getDescription",
                "getVisible", "getEnabled", "onAction", "getPressed", "getImage", "getContent", "getTitle" };

            // Separators are left out, so their ids need not appear in Constants; among the rest,
            // the switch group must be present.
            var controls = doc.Descendants().Where(e => e.Attribute("id") != null && e.Name.LocalName != "separator").ToList();
            Assert.Contains(controls, e => e.Attribute("id").Value == Constants.RIBBON_G_SWITCH);
            foreach (XElement e in controls)
            {
                Assert.Contains(e.Attribute("id").Value, constants);
            }
            // Only the method name is checked against each callback attribute, not its parameters.
            foreach (XAttribute a in doc.Descendants().SelectMany(e => e.Attributes()).Where(a => callbackAttributes.Contains(a.Name.LocalName)))
            {
                Assert.NotNull(typeof(Addin).GetMethod(a.Value, BindingFlags.Public | BindingFlags.Instance));
            }
        }

        [Fact]
        public void Signed_out_user_sees_sign_in_and_only_the_settings_and_services_groups()
        {
            // An empty id is the signed-out state for these rules.
            Configurator.config.id = "";

            Assert.True(addin.getVisible(C(Constants.RIBBON_FORMS_SPREADSHEET_IMPORT_LOGIN)));
            Assert.False(addin.getVisible(C(Constants.RIBBON_MS_SETTINGS)));
            Assert.True(addin.GetGroupVisible(C(Constants.RIBBON_MENU_SETTINGS)));
            Assert.True(addin.GetGroupVisible(C(Constants.RIBBON_MS_SERVICES)));
            // A signed-out user without unauthenticated use sees neither the actions group nor the
            // edit group.
            Assert.False(addin.GetGroupVisible(C(Constants.RIBBON_GROUP_ACTIONS)));
            Assert.False(addin.GetGroupVisible(C(Constants.RIBBON_EDIT_GROUP)));

            // Only the whitelist is enabled; tutorials need unauthenticated use to be on.
            Assert.True(addin.GetEnabled(C(Constants.RIBBON_FORMS_SPREADSHEET_IMPORT_LOGIN)));
            Assert.True(addin.GetEnabled(C(Constants.RIBBON_HELP_WEB_DOCUMENTATION)));
            Assert.False(addin.GetEnabled(C(Constants.RIBBON_HELP_TUTORIALS)));
            Assert.False(addin.GetEnabled(C(Constants.RIBBON_COEDIT_JOIN)));

            // Turning on unauthenticated use opens the tutorials and the edit group to a
            // signed-out user, while joining a co-edit still needs sign-in.
            Configurator.config.enableUnauthentication = true;
            Assert.True(addin.GetEnabled(C(Constants.RIBBON_HELP_TUTORIALS)));
            Assert.True(addin.GetGroupVisible(C(Constants.RIBBON_EDIT_GROUP)));
            Assert.False(addin.GetEnabled(C(Constants.RIBBON_COEDIT_JOIN)));
        }

        [Fact]
        public void Signed_in_user_sees_every_group_and_the_settings_instead_of_sign_in()
        {
            // Any non-empty id counts as signed in here.
            Configurator.config.id = "user-1";

            Assert.False(addin.getVisible(C(Constants.RIBBON_FORMS_SPREADSHEET_IMPORT_LOGIN)));
            Assert.True(addin.getVisible(C(Constants.RIBBON_MS_SETTINGS)));
            Assert.True(addin.GetGroupVisible(C(Constants.RIBBON_GROUP_ACTIONS)));
            Assert.True(addin.GetGroupVisible(C(Constants.RIBBON_MS_SERVICES)));
            Assert.True(addin.GetEnabled(C(Constants.RIBBON_COEDIT_JOIN)));
            Assert.True(addin.GetEnabled(C(Constants.RIBBON_HELP_TUTORIALS)));

            // The simplified ribbon hides the actions group; sync add-in mode hides the services.
            Configurator.config.fullRibbonEnabled = false;
            Assert.False(addin.GetGroupVisible(C(Constants.RIBBON_GROUP_ACTIONS)));
            Configurator.config.syncAddin = true;
            Assert.False(addin.GetGroupVisible(C(Constants.RIBBON_MS_SERVICES)));
        }

        [Fact]
        public void Pending_activation_or_another_client_type_keeps_the_ribbon_off()
        {
            Configurator.config.id = "user-1";
            // Pending activation disables even the settings button and the switch group for a
            // signed-in user.
            Configurator.config.activation = true;
            Assert.False(addin.GetEnabled(C(Constants.RIBBON_MS_SETTINGS)));
            Assert.False(addin.GetEnabled(C(Constants.RIBBON_G_SWITCH)));

            Configurator.config.activation = false;
            // The WWW client type hides the settings menu, which the BELLERO client shows even to
            // a signed-out user.
            Configurator.clientType = CommonUtil.ClientInstance.WWW;
            Assert.False(addin.GetGroupVisible(C(Constants.RIBBON_MENU_SETTINGS)));
            Assert.False(addin.GetGroupVisible(C(Constants.RIBBON_GROUP_ACTIONS)));
        }
    }
}
