/*
 * Backs a WPF dialog for connecting to a SQL Server, MySQL or PostgreSQL database: bound
 * properties hold the host, port, user, password, database and schema, along with the lists
 * offered for each, and commands respond to view events. On load, the database type comes from the
 * constructor or from the type last saved in Settings. The matching Load routine then clears every
 * field and refills it from that type's saved host and user lists. Database and schema lists are
 * filled on demand by testing a connection string from BuildConnectionString and reading names
 * through the format model for DBType. Connect validates the fields and tests the connection; on
 * success it saves the host, the user and optionally the password, then sets DialogResult to true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

using GalaSoft.MvvmLight.Command;

using GISSaaS.IO;
using GISSaaS.IO.Format;
using GalaSoft.MvvmLight.Messaging;

using GIS4CAD;
using Dialogs;
using Host;
using ViewModelCommands;

namespace DatabaseConnection
{
    /// <summary>
    /// Derives from SimpleMvvmToolkit's ViewModelBase so NotifyPropertyChanged can name the
    /// property with a lambda; each setter below stores its value before raising the notification.
    /// </summary>
    internal class ConnectionViewModel : SimpleMvvmToolkit.ViewModelBase<ConnectionViewModel>
    {
        /// <summary>
        /// Type requested through the second constructor; when null, LoadedCommand_Execute falls
        /// back to the type last saved in Settings.
        /// </summary>
        DatabaseType? currentDBType;

        private string host;
        private List<string> hosts;
        private int? port;
        private string userName;
        private List<string> userNames;
        private string password;
        private string databaseName;
        private List<string> databaseNames;
        private string schemaName;
        private List<string> schemaNames;
        private bool? dialogResult;
        private bool isBusy;
        private bool isSQLServerChecked;
        private bool isMySQLChecked;
        private bool isPostgreSQLChecked;
        private bool isSavePassword;
        private Visibility portVisibility;
        private Visibility schemaVisibility;
        private bool isSelectDBTypeEnabled;

        /// <summary>
        /// Result flag the caller can read; it is assigned only by ConnectCommand_Execute, false
        /// after a failed test and true after a successful one.
        /// </summary>
        public bool connectionSucceeded;

        /// <summary>
        /// Type that BuildConnectionString, the format lookups and LoadSchemaNames act on; only the
        /// three click handlers assign it.
        /// </summary>
        public DatabaseType DBType;

        /// <summary>
        /// Default state: SQL Server is the checked type, the port and schema fields are hidden,
        /// and the type selector is enabled.
        /// </summary>
        public ConnectionViewModel()
        {
            // Assigned to the field directly, so the UserName setter's password clearing and
            // message are skipped; a Load routine replaces this value once the view loads.
            this.userName = Resources.Localized.IPAddress1;
            this.isSQLServerChecked = true;
            this.portVisibility = Visibility.Collapsed;
            this.schemaVisibility = Visibility.Collapsed;
            this.isSelectDBTypeEnabled = true;
        }

        /// <summary>
        /// Chains to the default constructor, then fixes the type to open with; the type selector
        /// is disabled unless the caller passes true.
        /// </summary>
        public ConnectionViewModel(DatabaseType dBType,bool isSelectDBTypeEnabled = false)
            : this()
        {
            currentDBType = dBType;
            IsSelectDBTypeEnabled = isSelectDBTypeEnabled;
        }

        #region 属性

        public string Host
        {
            get
            {
                return host;
            }
            set
            {
                // GetDatabaseNames only queries when DatabaseNames is null or empty, so nulling it
                // here makes the next dropdown open fetch names for the new host.
                host = value;
                //这里要清空两个 list 为了能触发列表项的修改通知消息
                DatabaseNames = null;
                SchemaNames = null;
                NotifyPropertyChanged(vm => vm.Host);
            }
        }
        public List<string> Hosts
        {
            get
            {
                return hosts;
            }
            set
            {
                hosts = value;
                NotifyPropertyChanged(vm => vm.Hosts);
            }
        }

        public int? Port
        {
            get
            {
                return port;
            }
            set
            {
                port = value;
                NotifyPropertyChanged(vm => vm.Port);
            }
        }

        public string UserName
        {
            get
            {
                return userName;
            }
            set
            {
                userName = value;
                NotifyPropertyChanged(vm => vm.UserName);
                // Changing the user always wipes the password, so code restoring a saved password
                // must set Password after UserName, as the Load routines do.
                this.Password = string.Empty;
                // Broadcasts the now empty password with the UpdatePWDEvent token, so any
                // recipient registered for that token receives the cleared value.
                Messenger.Default.Send(Password, Messages.UpdatePWDEvent);
            }
        }
        public List<string> UserNames
        {
            get
            {
                return userNames;
            }
            set
            {
                userNames = value;
                NotifyPropertyChanged(vm => vm.UserNames);
            }
        }

        public string Password
        {
            get
            {
                return password;
            }
            set
            {
                password = value;
                NotifyPropertyChanged(vm => vm.Password);
            }
        }

        public string DatabaseName
        {
            get
            {
                return databaseName;
            }
            set
            {
                databaseName = value;
                // Schema names load before notification so a "public" schema can be preselected;
                // for non-PostgreSQL types LoadSchemaNames returns at once and SchemaNames keeps
                // whatever it held.
                LoadSchemaNames();

                // If the list is null or lacks "public", SchemaName is left as it was rather than
                // cleared.
                if (SchemaNames != null &&
                    SchemaNames.Contains("public"))
                {
                    SchemaName = "public";
                }

                NotifyPropertyChanged(vm => vm.DatabaseName);
            }
        }
        public List<string> DatabaseNames
        {
            get
            {
                return databaseNames;
            }
            set
            {
                databaseNames = value;
                NotifyPropertyChanged(vm => vm.DatabaseNames);
            }
        }

        public string SchemaName
        {
            get
            {
                return schemaName;
            }
            set
            {
                schemaName = value;
                NotifyPropertyChanged(vm => vm.SchemaName);
            }
        }
        public List<string> SchemaNames
        {
            get
            {
                return schemaNames;
            }
            set
            {
                schemaNames = value;
                NotifyPropertyChanged(vm => vm.SchemaNames);
            }
        }

        public bool? DialogResult
        {
            get
            {
                return dialogResult;
            }
            set
            {
                dialogResult = value;
                NotifyPropertyChanged(vm => vm.DialogResult);
            }
        }

        public bool IsBusy
        {
            get
            {
                return isBusy;
            }
            set
            {
                isBusy = value;
                NotifyPropertyChanged(vm => vm.IsBusy);
            }
        }

        public bool IsSQLServerChecked
        {
            get
            {
                return isSQLServerChecked;
            }
            set
            {
                isSQLServerChecked = value;
                NotifyPropertyChanged(p => p.IsSQLServerChecked);
            }
        }
        public bool IsMySQLChecked
        {
            get
            {
                return isMySQLChecked;
            }
            set
            {
                isMySQLChecked = value;
                NotifyPropertyChanged(p => p.IsMySQLChecked);
            }

        }

        public bool IsPostgreSQLChecked
        {
            get
            {
                return isPostgreSQLChecked;
            }
            set
            {
                isPostgreSQLChecked = value;
                NotifyPropertyChanged(p => p.IsPostgreSQLChecked);
            }
        }

        public bool IsSavePassword
        {
            get
            {
                return isSavePassword;
            }
            set
            {
                isSavePassword = value;
                NotifyPropertyChanged(p => p.IsSavePassword);
            }
        }

        public Visibility IsPortVisibility
        {
            get
            {
                return portVisibility;
            }
            set
            {
                portVisibility = value;
                NotifyPropertyChanged(p => p.IsPortVisibility);
            }
        }

        public Visibility IsSchemaVisibility
        {
            get
            {
                return schemaVisibility;
            }
            set
            {
                schemaVisibility = value;
                NotifyPropertyChanged(p => p.IsSchemaVisibility);
            }
        }

        public bool IsSelectDBTypeEnabled
        {
            get
            {
                return isSelectDBTypeEnabled;
            }
            set
            {
                isSelectDBTypeEnabled = value;
                NotifyPropertyChanged(p => p.IsSelectDBTypeEnabled);
            }
        }

        #endregion

        /// <summary>
        /// Picks the key layout by DBType; any type other than PostgreSql or MySql gets the SQL
        /// Server style keys. Example: PostgreSql with host h, user u, database d, password p and
        /// Port 5432 gives "Server=h;User Id=u;Database=d;Password=p;Port=5432".
        /// </summary>
        public string BuildConnectionString()
        {
            string connectString = string.Empty;

            if (DBType == DatabaseType.PostgreSql)
            {
                connectString = string.Format("Server={0};User Id={1};Database={2};Password={3}", Host, UserName, DatabaseName, Password);
            }
            else if (DBType == DatabaseType.MySql)
            {
                // The placeholders are reordered, but the arguments are the same four, so database
                // comes first in the text while Host is still {0}.
                connectString = string.Format("database={2};server={0};user id={1}; password={3}", Host, UserName, DatabaseName, Password);
            }
            else
            {
                connectString = string.Format(
    @"Data Source={0};User ID={1};Initial Catalog={2};Password={3}",
                                Host, UserName, DatabaseName, Password);
            }

            // Port is appended only when set; the Load routines reset it to null and only the
            // MySQL and PostgreSQL click handlers give it a value.
            if (Port.HasValue)
            {
                connectString = connectString + ";Port=" + Port.ToString();
            }

            return connectString;
        }

        #region 命令

        /// <summary>
        /// Each command getter creates a new command object on every access, so the handlers below
        /// that call Execute on these properties use a fresh instance each time.
        /// </summary>
        public ICommand LoadedCommand
        {
            get
            {
                return new ActionCommand(this.LoadedCommand_Execute);
            }
        }

        public ICommand SQLServerClickCommand
        {
            get
            {
                return new ActionCommand(this.SQLServerClickCommand_Execute);
            }
        }

        public ICommand MySQLClickCommand
        {
            get
            {
                return new ActionCommand(this.MySQLClickCommand_Execute);
            }
        }

        public ICommand PostgreSQLClickCommand
        {
            get
            {
                return new ActionCommand(this.PostgreSQLClickCommand_Execute);
            }
        }

        public ICommand ConnectCommand
        {
            get
            {
                return new ActionCommand(this.ConnectCommand_Execute);
            }
        }

        /// <summary>
        /// Unlike the other commands this is a method, so the view must call it to obtain the test
        /// command.
        /// </summary>
        public ICommand CreateTestCommand()
        {
            return new ActionCommand(this.TestCommand_Execute);
        }


        public ICommand KeyDownCommand
        {
            get
            {
                // Forwards each key event to Key_Down, where only Enter has an effect.
                return new RelayCommand<System.Windows.Input.KeyEventArgs>(p => Key_Down(p));
            }
        }

        public ICommand DatabaseOpenedCommand
        {
            get
            {
                // Runs when the database dropdown opens; names are fetched only if the cached list
                // is empty.
                return new RelayCommand(GetDatabaseNames);
            }
        }

        public ICommand SchemaOpenedCommand
        {
            get
            {
                return new ActionCommand(() => { });
            }
        }

        #endregion

        /// <summary>
        /// 测试数据库联通性
        /// </summary>
        public void LoadSchemaNames()
        {
            // Schema listing is only wired for PostgreSQL; any other type returns without touching
            // SchemaNames.
            if (DBType != DatabaseType.PostgreSql)
            {
                return;
            }

            // Every connection field must be filled before a server round trip is attempted; a
            // blank field returns silently, with no message.
            if (string.IsNullOrWhiteSpace(Host))
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(UserName))
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(Password))
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(DatabaseName))
            {
                return;
            }
            // The format is looked up by the enum's name; the guard above ensures that name is
            // PostgreSql.
            PostgreSqlFormatModel format = FileFormatModel.GetFormat(DBType.ToString()) as PostgreSqlFormatModel;
            string error = null;
            // The connection is tested first so a failure shows the driver's error text; schema
            // names are read only after a successful test, using a second freshly built string.
            if (format.TestConnection(BuildConnectionString(), ref error) == true)
            {
                SchemaNames = format.ReadSchemaNames(BuildConnectionString());
            }
            else
            {
                MessageBoxHelper.ShowMessage(PluginSettings.ConnectionWindow, error, null, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        #region load 3 kinds of database

        /// <summary>
        /// Saved lists are reversed because SaveSetting appends the latest entry at the end.
        /// Example: a stored list [a, b, c] becomes [c, b, a], so the most recently used host c is
        /// offered first and selected.
        /// </summary>
        void LoadSQLServer()
        {
            // clear runs first, so Hosts and UserNames are empty lists rather than null even when
            // no settings exist, which keeps the Count checks below from failing.
            clear();

            if (Settings.Default.SQLServerIPList != null)
            {
                Hosts = new List<string>(Settings.Default.SQLServerIPList.Cast<string>().Reverse());
            }
            if (Settings.Default.SQLServerUserList != null)
            {
                UserNames = new List<string>(Settings.Default.SQLServerUserList.Cast<string>().Reverse());
            }

            if (Hosts.Count > 0)
            {
                Host = Hosts[0];
            }

            if (UserNames.Count > 0)
            {
                // UserName is set before Password because the UserName setter wipes the password;
                // the restored password is then rebroadcast and the save-password box is ticked.
                UserName = UserNames[0];

                if (!string.IsNullOrWhiteSpace(Settings.Default.LastSQLServerPassword))
                {
                    Password = Settings.Default.LastSQLServerPassword;
                    Messenger.Default.Send(Password, Messages.UpdatePWDEvent);
                    IsSavePassword = true;
                }
            }
            else
            {
                // With no saved users, the default SQL Server login name is filled in.
                UserName = "sa";
            }
        }

        /// <summary>
        /// Same steps as LoadSQLServer, using the MySQL lists and saved password and falling back
        /// to "root".
        /// </summary>
        void LoadMySQL()
        {
            clear();

            if (Settings.Default.MySQLIPList != null)
            {
                Hosts = new List<string>(Settings.Default.MySQLIPList.Cast<string>().Reverse());
            }
            if (Settings.Default.MySQLUserList != null)
            {
                UserNames = new List<string>(Settings.Default.MySQLUserList.Cast<string>().Reverse());
            }

            if (Hosts.Count > 0)
            {
                Host = Hosts[0];
            }

            if (UserNames.Count > 0)
            {
                UserName = UserNames[0];

                if (!string.IsNullOrWhiteSpace(Settings.Default.LastMySQLPassword))
                {
                    Password = Settings.Default.LastMySQLPassword;
                    Messenger.Default.Send(Password, Messages.UpdatePWDEvent);
                    IsSavePassword = true;
                }
            }
            else
            {
                UserName = "root";
            }
        }

        /// <summary>
        /// Same steps as LoadSQLServer, using the PostgreSQL lists and saved password and falling
        /// back to "postgres".
        /// </summary>
        void LoadPostgreSQL()
        {
            clear();

            if (Settings.Default.PostgreSQLIPList != null)
            {
                Hosts = new List<string>(Settings.Default.PostgreSQLIPList.Cast<string>().Reverse());
            }

            if (Settings.Default.PostgreSQLUserList != null)
            {
                UserNames = new List<string>(Settings.Default.PostgreSQLUserList.Cast<string>().Reverse());
            }

            if (Hosts.Count > 0)
            {
                Host = Hosts[0];
            }

            if (UserNames.Count > 0)
            {
                UserName = UserNames[0];

                if (!string.IsNullOrWhiteSpace(Settings.Default.LastPostgreSQLPassword))
                {
                    Password = Settings.Default.LastPostgreSQLPassword;
                    Messenger.Default.Send(Password, Messages.UpdatePWDEvent);
                    IsSavePassword = true;
                }
            }
            else
            {
                UserName = "postgres";
            }
        }

        /// <summary>
        /// Chooses by the first checked flag in the order SQL Server, MySQL, PostgreSQL; it does
        /// not assign DBType and does nothing if no flag is set.
        /// </summary>
        void LoadDefault()
        {
            if (IsSQLServerChecked)
            {
                LoadSQLServer();
            }
            else if (IsMySQLChecked)
            {
                LoadMySQL();
            }
            else if (IsPostgreSQLChecked)
            {
                LoadPostgreSQL();
            }
        }

        #region 清空数据库类型内容

        /// <summary>
        /// Setting Host nulls both name lists through its setter, and setting UserName broadcasts
        /// an empty password, before every list is replaced with an empty one here.
        /// </summary>
        void clear()
        {
            this.Host = string.Empty;
            this.Hosts = new List<string>();
            this.UserName = string.Empty;
            this.UserNames = new List<string>();
            this.Port = null;
            this.Password = string.Empty;
            this.DatabaseNames = new List<string>();
            this.SchemaNames = new List<string>();

            this.IsSavePassword = false;
        }

        #endregion

        #region 在连接前将数据库联系信息保存，选择记住密码时则保存密码

        /// <summary>
        /// Chooses which lists to update by the first checked flag in the order SQL Server, MySQL,
        /// PostgreSQL, not by DBType. Removing an entry and re-adding it moves it to the end.
        /// Example: hosts [a, b] with Host a become [b, a], which the Load routines reverse to show
        /// a first.
        /// </summary>
        void SaveSetting()
        {
            if (IsSQLServerChecked)
            {
                if (Settings.Default.SQLServerIPList == null)
                {
                    Settings.Default.SQLServerIPList = new System.Collections.Specialized.StringCollection();
                }
                if (Settings.Default.SQLServerIPList.Contains(Host))
                {
                    Settings.Default.SQLServerIPList.Remove(Host);
                }
                Settings.Default.SQLServerIPList.Add(Host);

                if (Settings.Default.SQLServerUserList == null)
                {
                    Settings.Default.SQLServerUserList = new System.Collections.Specialized.StringCollection();
                }
                if (Settings.Default.SQLServerUserList.Contains(UserName))
                {
                    Settings.Default.SQLServerUserList.Remove(UserName);
                }
                Settings.Default.SQLServerUserList.Add(UserName);

                // The saved password is overwritten either way, so unticking the option erases a
                // previously stored password on the next successful connect.
                if (IsSavePassword)
                {
                    Settings.Default.LastSQLServerPassword = Password;
                }
                else
                {
                    Settings.Default.LastSQLServerPassword = string.Empty;
                }
                // Writes the updated lists and password to the user settings store immediately.
                Settings.Default.Save();
            }
            else if (IsMySQLChecked)
            {
                if (Settings.Default.MySQLIPList == null)
                {
                    Settings.Default.MySQLIPList = new System.Collections.Specialized.StringCollection();
                }
                if (Settings.Default.MySQLIPList.Contains(Host))
                {
                    Settings.Default.MySQLIPList.Remove(Host);
                }
                Settings.Default.MySQLIPList.Add(Host);

                if (Settings.Default.MySQLUserList == null)
                {
                    Settings.Default.MySQLUserList = new System.Collections.Specialized.StringCollection();
                }
                if (Settings.Default.MySQLUserList.Contains(UserName))
                {
                    Settings.Default.MySQLUserList.Remove(UserName);
                }
                Settings.Default.MySQLUserList.Add(UserName);

                if (IsSavePassword)
                {
                    Settings.Default.LastMySQLPassword = Password;
                }
                else
                {
                    Settings.Default.LastMySQLPassword = string.Empty;
                }
                Settings.Default.Save();
            }
            else if (IsPostgreSQLChecked)
            {
                if (Settings.Default.PostgreSQLIPList == null)
                {
                    Settings.Default.PostgreSQLIPList = new System.Collections.Specialized.StringCollection();
                }
                if (Settings.Default.PostgreSQLIPList.Contains(Host))
                {
                    Settings.Default.PostgreSQLIPList.Remove(Host);
                }
                Settings.Default.PostgreSQLIPList.Add(Host);

                if (Settings.Default.PostgreSQLUserList == null)
                {
                    Settings.Default.PostgreSQLUserList = new System.Collections.Specialized.StringCollection();
                }
                if (Settings.Default.PostgreSQLUserList.Contains(UserName))
                {
                    Settings.Default.PostgreSQLUserList.Remove(UserName);
                }
                Settings.Default.PostgreSQLUserList.Add(UserName);

                if (IsSavePassword)
                {
                    Settings.Default.LastPostgreSQLPassword = Password;
                }
                else
                {
                    Settings.Default.LastPostgreSQLPassword = string.Empty;
                }
                Settings.Default.Save();
            }
        }

        #endregion

        #endregion

        #region DatabaseConnnectView 的交互逻辑

        /// <summary>
        /// 界面加载时，默认加载SQLServer数据库，加载该数据库的上次的联系信息
        /// </summary>
        private void LoadedCommand_Execute()
        {
            // A type passed to the constructor overrides the last saved type; a saved string
            // matching none of the three names loads nothing.
            string dbtype = string.Empty;
            if (currentDBType.HasValue)
            {
                dbtype = currentDBType.Value.ToString();
            }
            else if (!string.IsNullOrWhiteSpace(Settings.Default.LastConnectDBType))
            {
                dbtype = Settings.Default.LastConnectDBType;
            }
            if (!string.IsNullOrWhiteSpace(dbtype))
            {
                // Saved types are compared as enum names, so the string stored by the click
                // handlers must match DatabaseType.ToString() exactly.
                if (dbtype == DatabaseType.SQLServer.ToString())
                {
                    IsSQLServerChecked = true;
                    SQLServerClickCommand.Execute(null);
                }
                else if (dbtype == DatabaseType.MySql.ToString())
                {
                    IsMySQLChecked = true;
                    MySQLClickCommand.Execute(null);
                }
                else if (dbtype == DatabaseType.PostgreSql.ToString())
                {
                    IsPostgreSQLChecked = true;
                    PostgreSQLClickCommand.Execute(null);
                }
            }
            else
            {
                // With no type known at all, the checked flag decides; the default constructor
                // leaves SQL Server checked.
                LoadDefault();
            }
        }

        /// <summary>
        /// 选择SQLServer数据库，并加载该数据库上次的联系，端口信息
        /// </summary>
        private void SQLServerClickCommand_Execute()
        {
            // The choice is saved before loading, so the next dialog opens with this type even if
            // no connection is made.
            DBType = DatabaseType.SQLServer;
            Settings.Default.LastConnectDBType = DBType.ToString();
            Settings.Default.Save();

            LoadSQLServer();

            // Covers a saved first user name that is empty; LoadSQLServer already fills in "sa"
            // when there are no saved users.
            if (string.IsNullOrEmpty(UserName))
            {
                UserName = "sa";
            }

            //向界面视图绑定端口框的可见性
            IsPortVisibility = Visibility.Collapsed;

            //向界面视图绑定模式框的可见性
            IsSchemaVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// 选中 MySQL 数据库，并加载该数据库上次的联系，端口信息
        /// </summary>
        private void MySQLClickCommand_Execute()
        {
            DBType = DatabaseType.MySql;
            Settings.Default.LastConnectDBType = DBType.ToString();
            Settings.Default.Save();

            LoadMySQL();

            if (string.IsNullOrEmpty(UserName))
            {
                UserName = "root";
            }
            //设置连接端口号为3306
            if (!Port.HasValue)
            {
                // LoadMySQL's clear leaves Port null, so it is set to 3306 here every time this
                // handler runs.
                Port = 3306;
            }
            //向界面视图端口框的可见性
            IsPortVisibility = Visibility.Visible;

            //向界面视图绑定模式框的可见性
            IsSchemaVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// 选择PostgreSQL数据库，并加载该数据库上次的联系，端口，模式等信息
        /// </summary>
        private void PostgreSQLClickCommand_Execute()
        {
            DBType = DatabaseType.PostgreSql;
            Settings.Default.LastConnectDBType = DBType.ToString();
            Settings.Default.Save();

            LoadPostgreSQL();

            if (string.IsNullOrEmpty(UserName))
            {
                UserName = "postgres";
            }
            //设置连接端口号为5432
            if (!Port.HasValue)
            {
                // As with MySQL, the preceding clear leaves Port null, so PostgreSQL always starts
                // at 5432.
                Port = 5432;
            }
            // PostgreSQL shows both the port and the schema fields; SQL Server hides both and
            // MySQL shows only the port.
            IsPortVisibility = Visibility.Visible;

            //向界面视图绑定模式框的可见性
            IsSchemaVisibility = Visibility.Visible;
        }

        /// <summary>
        /// Checks fields in a fixed order and stops at the first blank one with a localized prompt;
        /// the schema is required only for PostgreSQL.
        /// </summary>
        private void ConnectCommand_Execute()
        {
            if (string.IsNullOrWhiteSpace(Host))
            {
                MessageBoxHelper.ShowMessage(PluginSettings.ConnectionWindow, Resources.Localized.PleaseInputIP, null, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            if (string.IsNullOrWhiteSpace(UserName))
            {
                MessageBoxHelper.ShowMessage(PluginSettings.ConnectionWindow, Resources.Localized.PleaseInputUserName, null, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            if (string.IsNullOrWhiteSpace(Password))
            {
                MessageBoxHelper.ShowMessage(PluginSettings.ConnectionWindow, Resources.Localized.PleaseInputPwd, null, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            if (string.IsNullOrWhiteSpace(DatabaseName))
            {
                MessageBoxHelper.ShowMessage(PluginSettings.ConnectionWindow, Resources.Localized.PleaseInputName, null, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            if (DBType == DatabaseType.PostgreSql && string.IsNullOrWhiteSpace(SchemaName))
            {
                MessageBoxHelper.ShowMessage(PluginSettings.ConnectionWindow, Resources.Localized.PleaseInputSchemaName, null, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            // The busy flag brackets the connection test, which runs synchronously on the calling
            // thread.
            IsBusy = true;

            string error = null;
            // The format is looked up by DBType's name and used through the general
            // DatabaseFormatModel, so the same path serves all three types.
            bool canConnect = (FileFormatModel.GetFormat(DBType.ToString()) as DatabaseFormatModel).TestConnection(BuildConnectionString(), ref error);

            IsBusy = false;
            if (canConnect == false)
            {

                // On failure the dialog stays open, nothing is saved, and the driver's error text
                // is shown.
                connectionSucceeded = false;
                MessageBoxHelper.ShowMessage(PluginSettings.ConnectionWindow, error, null, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
            {
                connectionSucceeded = true;
                // Settings are written only after a successful test, so hosts and users that fail
                // never enter the saved lists.
                SaveSetting();

                // Setting DialogResult to true signals success to the view bound to it.
                DialogResult = true;
            }
        }

        /// <summary>
        /// Requires only host, user and password, not a database name; the result is shown in a
        /// message box and does not change connectionSucceeded, Settings or DialogResult.
        /// </summary>
        private void TestCommand_Execute()
        {
            if (string.IsNullOrWhiteSpace(Host))
            {
                MessageBoxHelper.ShowMessage(PluginSettings.ConnectionWindow, "暂不支持其他数据库的连接测试", null, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            if (string.IsNullOrWhiteSpace(UserName))
            {
                MessageBoxHelper.ShowMessage(PluginSettings.ConnectionWindow, "密码不能为空", null, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            if (string.IsNullOrWhiteSpace(Password))
            {
                MessageBoxHelper.ShowMessage(PluginSettings.ConnectionWindow, "密码不能为空", null, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            IsBusy = true;

            string error = null;
            bool canConnect = (FileFormatModel.GetFormat(DBType.ToString()) as DatabaseFormatModel).TestConnection(BuildConnectionString(), ref error);

            IsBusy = false;

            if (canConnect == false)
            {
                MessageBoxHelper.ShowMessage(PluginSettings.ConnectionWindow, error, null, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
            {
                MessageBoxHelper.ShowMessage(PluginSettings.ConnectionWindow, Resources.Localized.TestConnectSuccess, null, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// Pressing Enter runs the same validation and connect path as the Connect button.
        /// </summary>
        private void Key_Down(System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                this.ConnectCommand.Execute(null);
            }
        }

        /// <summary>
        /// Uses the cached list when it has entries; otherwise it needs host, user and password,
        /// and the connection string carries whatever DatabaseName holds, possibly empty.
        /// </summary>
        private void GetDatabaseNames()
        {
            if (DatabaseNames == null || DatabaseNames.Count == 0)
            {
                if (string.IsNullOrWhiteSpace(Host))
                {
                    return;
                }

                if (string.IsNullOrWhiteSpace(UserName))
                {
                    return;
                }

                if (string.IsNullOrWhiteSpace(Password))
                {
                    return;
                }

                string error = null;
                // Works for any of the three types through the general format model, unlike
                // LoadSchemaNames, which is limited to PostgreSQL.
                var format = FileFormatModel.GetFormat(DBType.ToString()) as DatabaseFormatModel;
                bool result = format.TestConnection(BuildConnectionString(), ref error);
                // Names are read only after a successful test; on failure the error is shown and
                // the list stays empty, so the next dropdown open tries again.
                if (result == true)
                {
                    DatabaseNames = format.ReadDatabaseNames(BuildConnectionString());
                }
                else
                {
                    MessageBoxHelper.ShowMessage(PluginSettings.ConnectionWindow, error, null, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
        }

        #endregion

    }
}
