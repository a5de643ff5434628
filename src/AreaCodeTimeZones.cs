using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Resources;

namespace CallingCardApp
{
    /// <summary>
    /// Loads the country-code to time-zone rows once, then matches dialed numbers against them by
    /// their longest matching code prefix.
    /// </summary>
    public class AreaCodeTimeZones
    {
        private List<IDDCodeInfo> IDDCodesList; // List of timezone rows per area code
        private int _Initialized;

        private static string IDD_TZ_FILE = "Data/CountryAreaCode-TZ-Mapping.csv";

        // This first code stuff is to intialize the list of AreaCode timezones
        // from a resource file CountryAreaCode-TZ-Mapping.csv
        // stored is:   AreaCode => TZ info
        // The loading runs on a background thread.

        public bool IsInitialized()
        {
            // Comparing with 1 and writing 1 never changes the flag, so this is simply an atomic
            // read of it across threads.
            return (Interlocked.CompareExchange(ref this._Initialized, 1, 1) == 1);
        }

        public void Initialize()
        {
            // The flag goes from 0 to 2 while loading, so only the first call starts a loader.
            if (Interlocked.CompareExchange(ref this._Initialized, 2, 0) == 0)
            {
                Thread LoadThread = new Thread(new ThreadStart(_LoadDictionaryOnBackgroundThread));
                LoadThread.Start();
            }
        }

        private void _LoadDictionaryOnBackgroundThread()
        {
            IDDCodesList = new List<IDDCodeInfo>();

            Uri iddfile = new Uri(IDD_TZ_FILE, UriKind.Relative);
            StreamResourceInfo sri = Application.GetResourceStream(iddfile);

            if (sri != null)
            {
                using (var reader = new StreamReader(sri.Stream))
                {
                    string line = "";

                    //First skip header
                    reader.ReadLine();
                    while ((line = reader.ReadLine()) != null)
                    {
                        // This is a plain comma split. Quoted fields holding commas are not kept
                        // together, and quotes are stripped only from the country name.
                        string[] split = line.Split(new string[] { "," }, StringSplitOptions.None);

                        IDDCodeInfo iddinfo = new IDDCodeInfo();

                        iddinfo.CountryName = split[0].Replace("\"", "").Trim();
                        iddinfo.AreaCode = split[1].Trim();
                        iddinfo.StartGMTBase = split[2].Trim();
                        // The end and DST columns are optional, so short rows leave them null.
                        iddinfo.EndGMTBase = split.Length > 3 ? split[3].Trim() : null;
                        iddinfo.StartDSTGMTBase = split.Length > 4 ? split[4].Trim() : null;
                        iddinfo.EndDSTGMTBase = split.Length > 5 ? split[5].Trim() : null;

                        IDDCodesList.Add(iddinfo);

                    }

                    reader.Close();

                    // The flag is set only after every row is added, so callers that check
                    // IsInitialized never walk a list that is still being filled. If the resource
                    // is missing, the flag stays 2 and every lookup returns an empty list.
                    Interlocked.Exchange(ref this._Initialized, 1);
                }
            }
        }
        //////////////////////////////////////////////////////////////////////////////////////
        // GetIDDCodeInfoAtAreaCode - get IDD country/region rows for phone #
        //////////////////////////////////////////////////////////////////////////////////////
        public List<IDDCodeInfo> GetIDDCodeInfoAtAreaCode(String PhoneNumber)
        {
            List<IDDCodeInfo> codelist = new List<IDDCodeInfo>();
            int maxcodelen = 0;

            if (this.IsInitialized())
            {
                // Strips formatting so that "+44 (20)" becomes "4420" before prefix matching.
                string number = PhoneNumber.Replace("+", "").Replace("(", "").Replace(")", "").Replace("[", "").Replace(".", "").Replace(" ", "");

                if (IDDCodesList != null)
                {
                    foreach (IDDCodeInfo row in IDDCodesList)
                    {
                        if (number.StartsWith(row.AreaCode))
                        {
                            // Find max length
                            maxcodelen = row.AreaCode.Length > maxcodelen ? row.AreaCode.Length : maxcodelen;
                            codelist.Add(row);
                        }
                    }
                }

                // Only return those areacodes that match maxlength
                List<IDDCodeInfo> codelistmax = new List<IDDCodeInfo>();
                // Keeps only the longest matching code. For "4420..." with rows "4" and "44", only
                // the "44" rows are returned. No match leaves maxcodelen at 0 and the result
                // empty.
                foreach (IDDCodeInfo row in codelist)
                {
                    if (row.AreaCode.Length == maxcodelen)
                    {
                        codelistmax.Add(row);
                    }
                }

                // Only return those with max length
                return codelistmax;
            }
            // Until loading finishes, this list is always empty.
            return codelist;
        }

        public string GetTimeFriendlyText(List<IDDCodeInfo> iddciList)
        {
            string result = "";
            int i = 0;

            string text;
            foreach (IDDCodeInfo row in iddciList)
            {
                text = row.CountryName + " " + row.GetTimeFriendlyText();
                if (!string.IsNullOrEmpty(text))
                {
                    result += text + "\r\n";
                    // Lists at most three rows; after the third, if more follow, it appends
                    // "More.." and stops.
                    if (i++ == 2 && iddciList.Count > 3)
                    {
                        result += "More..";
                        break;
                    }
                }
            }
            return result;
        }
    }
}
