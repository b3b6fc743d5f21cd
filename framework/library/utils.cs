using System;
using System.Collections;
using System.Configuration;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;
using System.Net.Configuration;
using System.Net.Mail;
using System.Reflection;
using System.Threading.Tasks;
using System.Web;

namespace framework_library
{
    public static class utils
    {
        /// <summary>The date stored for "no date".</summary>
        public static readonly DateTime EmptyDate = new DateTime(1900, 1, 1);

        /// <summary>Whether the session holds a value under that key.</summary>
        public static bool verifySession(string key)
        {
            return HttpContext.Current != null && HttpContext.Current.Session != null && HttpContext.Current.Session[key] != null;
        }

        /// <summary>Reads a date as the forms show it, dd/MM/yyyy.</summary>
        public static DateTime formatStringToDate(string value)
        {
            DateTime date;
            if (DateTime.TryParseExact(value.Trim(), new[] { "dd/MM/yyyy", "d/M/yyyy", "yyyy-MM-dd" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                return date;
            return EmptyDate;
        }

        /// <summary>A decimal as text with at most two decimals, e.g. "50" or "3.33".</summary>
        public static string returnFormattedDecimal(string value, bool thousands)
        {
            decimal d;
            if (!decimal.TryParse(value, NumberStyles.Number, CultureInfo.CurrentCulture, out d))
                return value;
            return d.ToString(thousands ? "#,0.##" : "0.##", CultureInfo.CurrentCulture);
        }

        public static void validateFolder(string path)
        {
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
        }

        /// <summary>
        /// Writes the image at sourcePath into targetFolder/fileName, scaled down to maxWidth with its aspect
        /// kept (onlyIfWider: narrower images keep their size); deleteSource removes the source afterwards.
        /// </summary>
        public static void ResizeImageMaxWidth(string sourcePath, string targetFolder, string fileName, bool onlyIfWider, bool deleteSource, int maxWidth)
        {
            using (Image source = Image.FromFile(sourcePath))
            {
                int width = source.Width;
                int height = source.Height;
                if (width > maxWidth || !onlyIfWider)
                {
                    height = (int)Math.Round((double)source.Height * maxWidth / source.Width);
                    width = maxWidth;
                }
                using (Bitmap target = new Bitmap(width, height))
                {
                    using (Graphics g = Graphics.FromImage(target))
                    {
                        g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                        g.DrawImage(source, 0, 0, width, height);
                    }
                    target.Save(Path.Combine(targetFolder, fileName), source.RawFormat);
                }
            }
            if (deleteSource)
                File.Delete(sourcePath);
        }

        /// <summary>One object of the given type per row, its properties filled from the columns of the same name.</summary>
        public static ArrayList ConvertDataTableToList(DataTable table, Type type)
        {
            ArrayList list = new ArrayList();
            foreach (DataRow row in table.Rows)
                list.Add(ConvertDataRow(row, type));
            return list;
        }

        /// <summary>As ConvertDataTableToList, the rows converted in parallel, in their order.</summary>
        public static ArrayList ConvertDataTableToListParallel(DataTable table, Type type)
        {
            object[] items = new object[table.Rows.Count];
            Parallel.For(0, items.Length, i => items[i] = ConvertDataRow(table.Rows[i], type));
            return new ArrayList(items);
        }

        private static object ConvertDataRow(DataRow row, Type type)
        {
            object obj = Activator.CreateInstance(type);
            foreach (DataColumn column in row.Table.Columns)
            {
                PropertyInfo prop = type.GetProperty(column.ColumnName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (prop == null || !prop.CanWrite || row[column] == DBNull.Value)
                    continue;
                Type target = Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType;
                prop.SetValue(obj, Convert.ChangeType(row[column], target, CultureInfo.InvariantCulture));
            }
            return obj;
        }

        /// <summary>
        /// A mail client and a message set up from web.config's system.net/mailSettings/smtp (Mono's SmtpClient does not read it).
        /// </summary>
        public static SmtpClient MailClient(out MailMessage message)
        {
            SmtpSection section = (SmtpSection)ConfigurationManager.GetSection("system.net/mailSettings/smtp");
            SmtpClient client = new SmtpClient();
            message = new MailMessage();
            if (section == null)
                return client;
            message.From = new MailAddress(section.From);
            client.DeliveryMethod = section.DeliveryMethod;
            if (section.DeliveryMethod == SmtpDeliveryMethod.SpecifiedPickupDirectory)
            {
                validateFolder(section.SpecifiedPickupDirectory.PickupDirectoryLocation);
                client.PickupDirectoryLocation = section.SpecifiedPickupDirectory.PickupDirectoryLocation;
            }
            else if (section.Network != null && !string.IsNullOrEmpty(section.Network.Host))
            {
                client.Host = section.Network.Host;
                client.Port = section.Network.Port;
            }
            return client;
        }

        /// <summary>The whole years, months and days from one date to another.</summary>
        public static Age FormatAge(DateTime from, DateTime to)
        {
            Age age = new Age();
            age.years = to.Year - from.Year;
            if (to.Month < from.Month || (to.Month == from.Month && to.Day < from.Day))
                age.years--;
            DateTime afterYears = from.AddYears(age.years);
            while (afterYears.AddMonths(age.months + 1) <= to)
                age.months++;
            age.days = (to - afterYears.AddMonths(age.months)).Days;
            return age;
        }
    }

    public class Age
    {
        public int years;
        public int months;
        public int days;
    }
}
