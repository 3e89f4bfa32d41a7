using BELLERO.Client.Common;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace BELLERO.Client
{
    public partial class AddressBookForm : Form
    {
        private string[] addressBookContacts;
        private Core.AddressBookGroupObj[] addressBookGroupContacts;
        private ConfigureOutObjectForm caller;
        /// <summary>
        /// Starts empty and collects the joined addresses when Accept is pressed.
        /// </summary>
        private string finalAddressBookContacts;
        
        // Konstruktor
        public AddressBookForm(ConfigureOutObjectForm caller)
        {
            InitializeComponent();
            // Keeps the picker above other windows while it is open.
            this.TopMost = true;
            listBox1.Items.Clear();
            //laden der Kontakte und in das addressBookContacts Array schreiben
            addressBookContacts = Core.getAddressBook();

            //In die Liste aller Kontakte schreiben
            if (addressBookContacts != null)
            {
                // Contacts are shown as "first,last,email,(Contact),". The same line is copied
                // into the collected text on double-click, and the address is later read back out
                // of it by regex.
                foreach (string contacts in createAllContactsList(null))
                {
                    listBox1.Items.Add(contacts);
                }
            }

            //Laden der Gruppen inklusive Kontakte und in das addressBookGroupContacts Array schreiben 
            addressBookGroupContacts = Core.getContactGroups();
            if (addressBookGroupContacts != null)
                foreach (Core.AddressBookGroupObj group in addressBookGroupContacts)
                {
                    // This display format must stay in step with the group regex in
                    // addressBookFormAdd_Click. That regex recognises a line as a group and takes
                    // the name from its second capture.
                    string addressBookGroup = "/____" + Strings.GROUP + "____/  " + group.name + "  /____";
                    //jede Gruppe in die listBox schreiben 
                    int index = listBox1.Items.Add(addressBookGroup);
                }

            //uebergabe des Aufrufers 
            this.caller = caller;
            
            //string fuer den spaeteren weg
            this.finalAddressBookContacts = "";

            //Falls der Typ Exchange ist, wird der Buttonn dei zum Einlogge auffordert entfernt 
            if (Configurator.config.addressbookType == "Exchange")
            {
                addressBookWeb_label.Visible = false;
                // Moves both buttons up into the space left by the hidden login link.
                button2.Location = new System.Drawing.Point(button2.Location.X, 310);
                button1.Location = new System.Drawing.Point(button1.Location.X, 310);
            }
        }

        ~AddressBookForm()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        //in die to Aufrufliste uebernehmen 
        private void acceptButton_Click(object sender, EventArgs e)
        {
            try
            {
                //nur die Email Adressen aus der gewaehlten Zeile selektieren 
                var regex = new Regex(@"[@a-zA-Z0-9._%+-]+@[@a-zA-Z0-9.-]+\.[a-zA-Z]+");

                //Liste der gefundenen Email Adressen 
                var matches = regex.Matches(richTextBox1.Text);
                List<string> emailsFound = new List<string>();

                //pruefung ob die Email und daher der Kontakt schon in der Liste vorhaden ist. Falls nicht wird er in dei liste geschrieben 
                foreach (Match m in matches)
                {
                    if (!emailsFound.Contains(m.Value.ToLower()))
                    {
                        emailsFound.Add(m.Value.ToLower());
                    }
                }

                //Die Email Adressen zu der Ausgabe max hinzufügen"
                foreach (string s in emailsFound)
                {
                    if (this.finalAddressBookContacts == "")
                   {
                        this.finalAddressBookContacts = this.finalAddressBookContacts + s.ToLower();
                    }
                    else
                    {
                        this.finalAddressBookContacts = this.finalAddressBookContacts + ";" + s.ToLower();
                    }
                }

                //Kontrolle  ob das Fenster frisch geöffnet wurde oder schon E-Mailadressen enthaelt 
                if(this.caller.recipient.Text.Equals(""))
                {
                    this.caller.recipient.Text = this.finalAddressBookContacts;
                }
                else
                {
                    this.caller.recipient.Text = this.caller.recipient.Text + ";" + this.finalAddressBookContacts;
                }

                //Fenster sachliesen 
                this.Close();
            }
            catch (Exception ex)
            {
                Logger.Error( "Loading AddressBook." , ex);
                Logger.Error(ex.StackTrace);
            }
        }

        //LinkLabel: damit wird der Eingabeprozess im Webbrowser geoeffnet 
        private void openAdressBookWebsite_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                Logger.Info("Opening the AddressBook website to get the checked in Adressbook.");

                // The picker closes only after the call returns. If it throws, the form stays open
                // and the error is logged.
                API.AutoLogin(true);
                this.Close();
            }
            catch (Exception ex)
            {
                Logger.Error( "OpenAdressBookWebsite_LinkClicked." , ex);
                Logger.Error(ex.StackTrace);
            }
        }

        //Bei jeder neuen Eingabe soll die gefilterte Liste der Kontakte bzw. Gruppen angezeigt werden
        private void textBox1_TextChanged(object sender, EventArgs e)
        {
            try
            {
                //Abfrage ob etwas in das textfeld geschireben wurde 
                if (textBox1.Text != "")
                {
                    // Disabling the box while the list is rebuilt moves focus away. Focus is set
                    // back to the box once filtering ends.
                    textBox1.Enabled = false;

                    //Falls etwas in der liste steht wird der Inhalt geloescht
                    listBox1.Items.Clear();

                    //Schreibt die Kontakte die den SUchastring enthalten rein 
                    if (addressBookContacts != null)
                    {
                        foreach (string contacts in createAllContactsList(textBox1.Text))
                        {
                            listBox1.Items.Add(contacts);
                        }
                    }
                    //Schreibt die Kontakte die den SUchastring enthalten rein 
                    if (addressBookGroupContacts != null)
                    {
                        foreach (string groups in createAllGroupsList(textBox1.Text))
                        {
                            listBox1.Items.Add(groups);
                        }
                    }
                    textBox1.Enabled = true;
                }
                //falls nichts im Textfeld steht und die Kontaktdatenbank  nicht null ist 
                else if (textBox1.Text == "" && addressBookContacts != null)
                {
                    //Falls Kontakte vorhanden sind, wird die Liste mit leerem String gefiltert 
                    listBox1.Items.Clear();
                    foreach (string allContacts in createAllContactsList(null))
                    {
                        listBox1.Items.Add(allContacts);
                    }
                    // In the cleared-filter branch, groups are listed again only when contacts
                    // were loaded as well.
                    if (addressBookGroupContacts != null)
                    {
                        foreach (string allgroups in createAllGroupsList(null))
                        {
                            listBox1.Items.Add(allgroups);
                        }
                    }
                }

                //Cursor im Textfeld
                textBox1.Focus();
            }
            catch (Exception ex)
            {
                Logger.Error( "filtering the contactlists." , ex);
                Logger.Error(ex.StackTrace);
            }
        }

        //filtert alle kontakte die auf den Inhalt des Filterfeldendes Textfeldes passen und zurueckgibt
        private List<string> createAllContactsList(string textInputBox)
        {
            //Durchsucht alle Kontakte und speichert diese in der liste allContacts
            if (textInputBox != null)
            {
                // The filter text is lowered once here and each field is lowered before comparing,
                // so the match is case-insensitive.
                textInputBox = textInputBox.ToLower();
            }
            List<string> allContacts = new List<string>();
            // Each entry needs at least three comma-separated fields, otherwise the indexing below
            // throws. A comma inside a name shifts the fields.
            foreach (string s in addressBookContacts)
            {
                //aufteilen in Vorname, Nachname, Email
                string[] splitter = s.Split(',');
                string firstName = splitter[0];
                string lastName = splitter[1];
                string email = splitter[2].ToLower();

                //Kontrolle ob alle Felder gefuellt sind oder dort "empty" steht 
                if (firstName == "empty")
                {
                    firstName = "";
                }
                if (lastName == "empty")
                {
                    lastName = "";
                }

                //Kontrolle ob der Inhalt des Textfeldes in einer der Zeichenketten enthaleten ist. Falls ja, wird der entsprechende Kontakt in die liste allContacts geschrieben 
                if (textInputBox != null)
                {
                    // A contact is kept if the text occurs in its first name, last name or
                    // address.
                    if (firstName.ToLower().Contains(textInputBox) ||
                       lastName.ToLower().Contains(textInputBox) ||
                       (email != null && email.ToLower().Contains(textInputBox)))
                    {
                        //wird wieder zur vernuenfigen Darstelung zusammengesetzt 
                        string contactToAdd = firstName + "," + lastName + "," + email + ",(Contact),";
                        allContacts.Add(contactToAdd);
                        // When there is a filter, a matching contact is added here and a
                        // non-matching one is dropped. The null branch below applies only when
                        // there is no filter.
                        continue;
                    }
                }

                //Wird ausguehrt falls das Textfeld leer ist. Dann werden alle Kontakte gelistet
                if (textInputBox == null)
                {
                    //wird wieder zur vernuenfigen Darstelung zusammengesetzt 
                    string contactToAdd = firstName + "," + lastName + "," + email + ",(Contact),";
                    allContacts.Add(contactToAdd);
                }

            }
            return allContacts;
        }
        
        //filtert alle Gruppen die auf den Inhalt des Filterfeldendes Textfeldes passen und zurueckgibt
        private List<string> createAllGroupsList(string textInputBox)
        {
            string groupString = Strings.GROUP;
            List<string> allGroups = new List<string>();

            if (textInputBox != null)
            {
                textInputBox = textInputBox.ToLower();
            }
            foreach (Core.AddressBookGroupObj group in addressBookGroupContacts)
            {
                //Kontrolle ob der Inhalt des Textfeldes in einer der Zeichenketten enthaleten ist. Falls ja, wird das ent`sprechende Gruppe in die listallGroup geschrieben 
                if (textInputBox != null)
                {
                    // Group names are filtered by case-insensitive substring, the same way as
                    // contacts.
                    if (group.name.ToLower().Contains(textInputBox))
                    {
                        //wird wieder zur vernuenfigen Darstelung zusammengesetzt 
                        string addressBookGroup = "/____" + groupString + "____/  " + group.name + "  /____";
                        allGroups.Add(addressBookGroup);
                        continue;
                    }
                }

                if (textInputBox == null)
                {
                    //wird wieder zur vernuenfigen Darstelung zusammengesetzt 
                    string addressBookGroup = "/____" + groupString + "____/  " + group.name + "  /____";
                    allGroups.Add(addressBookGroup);
                }
            }
            return allGroups;
        }

        //Achtung: diese methode wird nurnoch uer listbox1_doubleClick vom gleichen Entwickler verwandt.
        private void addressBookFormAdd_Click(object sender, EventArgs e)
        {
            try
            {
                //falls etwas ausgewaehlt wurde 
                if (listBox1.SelectedItem != null)
                {
                    //string mit der entsprechenden Ausgabe aus der liste laden
                    string inputList = listBox1.SelectedItem.ToString();

                    //aufteilen des strings falls es sich um eine Gruppe handelt 
                    var regex = new Regex(@"(\/\_+\w*\_+\/) +([\w\s]*)\s +\/\_+", RegexOptions.IgnoreCase);
                    // Group names made of characters other than letters, digits, '_' or whitespace
                    // do not match. Such a line falls through to the plain branch.
                    var matches = regex.Match(inputList);
                    if (matches.Success)
                    {
                        string groupname = matches.Groups[2].Value;

                        //In die Liste wird die die gesamte gruppe der mails geschreiben 
                        foreach (Core.AddressBookContact contact in findGroup(groupname).contactList)
                        {
                            //Jede gruppe wird in eine eigene zeile geschrieben 
                            string groupContact = contact.firstName + "," + contact.lastName + "," + contact.emailAddress.ToLower() + ",(Contact),";
                            // A group expands into one contact line per member, each ending in
                            // ';'. The accept step only needs the addresses inside these lines.
                            this.richTextBox1.Text += groupContact + ";";
                        }
                    }
                    //falls keine gruppe geschreiben wird das element so in die Zeile geschrieben 
                    else
                    {
                        // Contact lines are appended exactly as shown, followed by ';'.
                        this.richTextBox1.Text += listBox1.SelectedItem + ";";
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error( "Concat the contactlist" , ex);
                Logger.Error(ex.StackTrace);
            }

        }

        //sucht die Gruppe in dem Datenbankarray heraus und gibt diese zurueck 
        private Core.AddressBookGroupObj findGroup(string groupToFind)
        {
            foreach (Core.AddressBookGroupObj group in addressBookGroupContacts)
            {
                // The name comparison here is exact and case-sensitive, unlike the filter.
                if (group.name.Equals(groupToFind))
                {
                    return group;
                }
            }
            return null;
        }

        private void AddressBookForm_Load(object sender, EventArgs e)
        {

        }

        //schlisst das Fenster 
        private void button3_Click(object sender, EventArgs e)
        {
            try
            {
                Close();
            }
            catch (Exception bookEx)
            {
                Logger.Error( "closing the AddressBook" , bookEx);
            }
        }
        
        private void listBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
        }
    }
}
