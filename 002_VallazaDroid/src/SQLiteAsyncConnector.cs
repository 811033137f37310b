using System;
using System.IO;
using Vallaza.Droid;
using static Vallaza.App;
using SQLite;
using Xamarin.Forms;

[assembly: Dependency(typeof(SQLiteAsyncConnector))]
namespace Vallaza.Droid
{
    //Dependency is a feature provided by Xamarin.Forms to use native functionality, by custom implementation, 
    //per platform and allowing sharing it throughout the Xamarin.Forms project
    public class SQLiteAsyncConnector : ISQLiteConnector
    {
        //Creating SQLite database connection
        public SQLiteAsyncConnection GetConnection()
        {
            // Any failure here returns null, so callers must check for a missing connection.
            try
            {
                string docfolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                string path = System.IO.Path.Combine(docfolder, Constants.csDataBaseName_newbd);

                // The packaged database is copied once, on first run, to a temporary file that takes
                // the database's name only when complete; afterwards the local copy is kept and only
                // its schema is checked.
                if (!File.Exists(path))
                {
                    var context = Android.App.Application.Context;
                    Stream asset = context.Assets.Open(Constants.csDataBaseName_newbd);
                    FileStream fileStream = new FileStream(path + ".tmp", FileMode.Create);
                    // Copies in 1 KB chunks until Read returns 0 at end of asset.
                    var length = 1024;
                    byte[] buffer = new byte[length];
                    int bytesRead = length;
                    while ((bytesRead = asset.Read(buffer, 0, length)) > 0)
                    {
                        fileStream.Write(buffer, 0, bytesRead);
                    }
                    fileStream.Flush();
                    fileStream.Close();
                    asset.Close();
                    File.Move(path + ".tmp", path);
                }
                else
                {
                    var probe = new SQLiteConnection(path, true);
                    try
                    {
                        // Used as a probe: if the NamePrice column is missing the query throws.
                        var rows = probe.Query<Type_Delivery>("SELECT * FROM type_delivery Where NamePrice=?");

                        if (rows == null)
                        {
                            System.Console.WriteLine("Есть поле NamePrice:");
                        }
                    }
                    catch (Exception ex)
                    {
                        // Matching the exact SQLite message ties this check to that wording; other
                        // errors are ignored.
                        if (ex.Message == "no such column: NamePrice")
                        {
                            // CreateTable on an existing table adds columns missing from the
                            // Type_Delivery model.
                            probe.CreateTable<Type_Delivery>();
                            System.Console.WriteLine("Нет поля NamePrice:" + ex.Message);
                        }
                    }
                    probe.Close();
                }
                // Dates are stored as ticks; this must match how existing rows were written.
                return new SQLiteAsyncConnection(path, storeDateTimeAsTicks: true);
            }
            catch (Exception ex)
            {
                Android.Util.Log.Error("SQLiteAsyncConnector", ex.ToString());
            }
            return null;
        }
    }
}
