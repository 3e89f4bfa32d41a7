/*
 * Holds an optional specific culture built from an identifier, where null means the installed UI
 * culture. Apply sets the current thread's UI culture, then calls the configurator's
 * menu-invalidate delegate if one is set.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;

namespace BELLERO.Client.Common
{
    public class Culture
    {
        public System.Globalization.CultureInfo cultureInfo;

        public Culture(string id)
        {
            // A null or empty id leaves cultureInfo null, with no exception.
            if ( id == null || id.Equals("") )
            {
                this.cultureInfo = null;
                return;
            }
            try
            {
                // A neutral id such as "en" becomes a specific culture such as "en-US"; an invalid
                // id throws and falls back to null.
                this.cultureInfo = System.Globalization.CultureInfo.CreateSpecificCulture(id);
            }
            catch (Exception)
            {
                this.cultureInfo = null;
            }
        }

        public string GetName()
        {
            if ( cultureInfo == null )
            {
                return ("");
            }
            return cultureInfo.Name;
        }

        public override string ToString()
        {
            if (cultureInfo == null)
            {
                // A null culture shows a fixed placeholder label.
                return ( "<текущий>");
            }
            try
            {
                return cultureInfo.NativeName;
            }
            catch (Exception)
            {
                return ("");
            }
        }

        public void Apply()
        {
            if (cultureInfo == null)
            {
                System.Threading.Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.InstalledUICulture;
            }
            else
            {
                System.Threading.Thread.CurrentThread.CurrentUICulture = cultureInfo;
            }
            // The delegate is skipped when unset.
            if (Configurator.menuInvalidateDelegate != null)
            {
                Configurator.menuInvalidateDelegate();
            }
        }

    }



}
