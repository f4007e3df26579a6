using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using DataAccess.Entities;
using MySql.Data.MySqlClient;

namespace DataAccess
{
    /// <summary>Backup and restore of a database through the mysqldump and mysql client programs.</summary>
    public class MySQLCMD
    {
        private readonly string user;
        private readonly string password;

        public MySQLCMD(string user, string password)
        {
            this.user = user;
            this.password = password;
        }

        /// <summary>Dumps the database (with its views and procedures) into fileName; returns the exit code, 0 on success.</summary>
        public int mysqldump(string fileName, string database, out string error)
        {
            return Run("mysqldump", "--routines --single-transaction --result-file=\"" + fileName + "\" \"" + database + "\"", null, out error);
        }

        public int mysqldump(string path, string fileName, string database, out string error)
        {
            return mysqldump(Path.Combine(path, fileName), database, out error);
        }

        /// <summary>Runs the dump in path\fileName against the database.</summary>
        public int restoremysqldump(string path, string fileName, string database, out string error)
        {
            return Run("mysql", "\"" + database + "\"", Path.Combine(path, fileName), out error);
        }

        private int Run(string program, string arguments, string input, out string error)
        {
            // The server of the program's connection string; the password goes through the environment.
            var server = new MySqlConnectionStringBuilder(ROTOR_DB_dboDB.ConnectionString ?? "");
            var host = string.IsNullOrEmpty(server.Server) ? "localhost" : server.Server;
            var info = new ProcessStartInfo(program,
                string.Format(CultureInfo.InvariantCulture, "--host={0} --port={1} --user=\"{2}\" {3}", host, server.Port, user, arguments))
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardError = true,
                RedirectStandardInput = input != null
            };
            info.EnvironmentVariables["MYSQL_PWD"] = password ?? "";
            try
            {
                using (var process = System.Diagnostics.Process.Start(info))
                {
                    var stderr = process.StandardError.ReadToEndAsync();
                    if (input != null)
                    {
                        using (var file = File.OpenRead(input))
                        {
                            file.CopyTo(process.StandardInput.BaseStream);
                        }
                        process.StandardInput.Close();
                    }
                    process.WaitForExit();
                    error = stderr.Result;
                    return process.ExitCode;
                }
            }
            catch (Win32Exception e)
            {
                error = program + ": " + e.Message;
                return 1;
            }
        }
    }

    /// <summary>One configurable parameter value of a reagent serie as typed in; it must be a number.</summary>
    public class ValueOfSerie : INotifyPropertyChanged, IDataErrorInfo
    {
        private string value;

        public ValueOfSerie(string name, string value)
        {
            Name = name;
            this.value = value;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name { get; private set; }

        public string Value
        {
            get { return value; }
            set
            {
                this.value = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Value"));
                    PropertyChanged(this, new PropertyChangedEventArgs("Error"));
                }
            }
        }

        /// <summary>Empty when Value is a number of the current culture.</summary>
        public string Error
        {
            get
            {
                double number;
                return string.IsNullOrEmpty(value) || double.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out number)
                    ? "" : "Значение должно быть числом";
            }
        }

        public string this[string columnName]
        {
            get { return columnName == "Value" ? Error : ""; }
        }
    }
}

namespace DataAccess.Providers
{
    public static class CheckMySQLConnectionProvider
    {
        /// <summary>True when a connection can be opened with the string (false for a wrong password or no server).</summary>
        public static bool CheckMySQLConnection(string connectionString)
        {
            try
            {
                using (var connection = new MySqlConnection(connectionString))
                {
                    connection.Open();
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
