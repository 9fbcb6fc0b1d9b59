/*
 * Stores and reads archive records in a local SQL Server Compact database, using a context that
 * the injected RepositoryFactory creates anew for each call. Archive serialises each ArchiveData
 * to UTF-8 XML, gzips it and saves it as a row with a new GUID, the record's type and its UTC
 * timestamp. The Get methods reverse this, parsing each payload into either ArchiveData or
 * IDetectorObservation. Rows older than a cutoff can be deleted either by a Get call or by
 * DropOlderData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Obvilin.Client;
using Obvilin.Client.LocalDatabase;
using Obvilin.ClientCommon.WPF;
using System.Xml;
using System.Xml.Linq;
using System.Data.SqlServerCe;
using System.IO;
using System.Data.Linq;
using System.IO.Compression;
using System.Data.Entity;
using ArchiveData = Obvilin.ClientCommon.WPF.ArchiveData;

namespace Obvilin.Client.Repository
{
    /// <summary>
    /// ArchiveData repository
    /// </summary>
    internal class ArchiveDataRepository : IArchiveStore, IDetectorArchiver
    {
        #region Private Fields

        /// <summary>
        /// Factory method to create <see cref="ObvilinLocalDBContext"/>
        /// </summary>
        private readonly RepositoryFactory _repositoryFactory;

        /// <summary>
        /// A single UTF-8 encoding without a byte-order mark is used both to write and to decode
        /// payload XML; it is set once in the static constructor.
        /// </summary>
        static UTF8Encoding utf8NoBOM;

        #endregion // Private Fields

        #region Constructors

        /// <summary>
        /// Create instance of ArchiveDataRepository
        /// </summary>
        /// <param name="repositoryFactory">Factory method to create <see cref="ObvilinLocalDBContext"/></param>
        public ArchiveDataRepository(RepositoryFactory repositoryFactory)
        {
            // Null is rejected here because every method invokes the factory without checking it.
            if (repositoryFactory == null)
                throw new ArgumentNullException(StringResolver.GetString(2036214104));

            this._repositoryFactory = repositoryFactory;
        }

        static ArchiveDataRepository()
        {
            utf8NoBOM = new UTF8Encoding(false);
        }

        #endregion // Constructors   

        #region Methods   
     
        /// <summary>
        /// Inflates the gzip payload, decodes it as UTF-8, strips any leading BOM character and
        /// parses the XML into ArchiveData. A null or zero-length payload returns null, and the
        /// callers filter that out.
        /// </summary>
        private ArchiveData ReadIntoAD(Binary b)
        {
            if(b == null || b.Length == 0)
                return null;

            byte[] arr;

            using(MemoryStream memStream = new MemoryStream())
            {
                using (GZipStream gzipStream = new GZipStream(new MemoryStream(b.ToArray()), CompressionMode.Decompress))
                {
                    gzipStream.CopyTo(memStream);
                }
                arr = memStream.ToArray();
            }

            // GetString keeps a leading byte-order mark as the character U+FEFF, which would
            // otherwise come before the root element in the text that is parsed.
            string xmlData = utf8NoBOM.GetString(arr).TrimStart('\uFEFF');

            XElement dataAsXElement = XElement.Parse(xmlData);

            ArchiveData retVal = new ArchiveData(dataAsXElement); 

            return retVal;
        }

        /// <summary>
        /// Uses the same decode path as ReadIntoAD but passes the parsed XElement to
        /// DetectorObservationFromArchiveData.CreateFromArchiveData.
        /// </summary>
        internal static IDetectorObservation ReadIntoDetectorObservation(Binary b)
        {
            if (b == null || b.Length == 0)
                return null;

            byte[] arr;

            using (MemoryStream memStream = new MemoryStream())
            {
                using (GZipStream gzipStream = new GZipStream(new MemoryStream(b.ToArray()), CompressionMode.Decompress))
                {
                    gzipStream.CopyTo(memStream);
                }
                arr = memStream.ToArray();
            }

            string xmlData = utf8NoBOM.GetString(arr).TrimStart('\uFEFF');

            XElement dataAsXElement = XElement.Parse(xmlData);

            IDetectorObservation retVal = DetectorObservationFromArchiveData.CreateFromArchiveData(dataAsXElement);

            return retVal;
        }

        /// <summary>
        /// Get from repository
        /// </summary>
        public IDetectorObservation[] GetDetectorObservationsOfTypeDroppingOlderData(string type, DateTime sinceTimestampUTC, bool dropOlderData)
        {
            using (ObvilinLocalDBContext context = this._repositoryFactory.Invoke())
            {
                // The type and timestamp filter runs in the database. AsEnumerable then moves to
                // memory so that decompression runs for each row, and rows with empty payloads
                // drop out. For example, with sinceTimestampUTC at 10:00, a row stamped 10:00 is
                // returned and one stamped 09:59 is not.
                IDetectorObservation[] retVal = context.ArchiveDatas.Where(ad => ad.Type == type && ad.Timestamp >= sinceTimestampUTC).AsEnumerable().Select(adx => ReadIntoDetectorObservation(adx.Payload)).Where(ad2 => ad2 != null).ToArray();

                // The delete runs after ToArray has materialised the result, so the returned items
                // are unaffected. Its strict less-than is the exact complement of the >= filter,
                // so a row stamped exactly at sinceTimestampUTC is kept.
                if (dropOlderData)
                {
                    context.Database.ExecuteSqlCommand("DELETE Gadget.ArchiveData WHERE Type = @type and Timestamp < @sinceBeforeTimestampUTC",
                        new SqlCeParameter("type", type),
                        new SqlCeParameter("sinceBeforeTimestampUTC", sinceTimestampUTC)
                        );
                }
                return retVal;
            }
        }

        /// <summary>
        /// Get from repository
        /// </summary>
        public ArchiveData[] GetArchiveDataDroppingOlderData(string type, DateTime sinceTimestampUTC, bool dropOlderData)
        {
            using (ObvilinLocalDBContext context = this._repositoryFactory.Invoke())
            {
                ArchiveData[] retVal = context.ArchiveDatas.Where(ad => ad.Type == type && ad.Timestamp >= sinceTimestampUTC).AsEnumerable().Select(adx => ReadIntoAD(adx.Payload)).Where(ad => ad != null).ToArray();

                if(dropOlderData)
                {
                    context.Database.ExecuteSqlCommand("DELETE Gadget.ArchiveData WHERE Type = @type and Timestamp < @sinceBeforeTimestampUTC",
                        new SqlCeParameter("type", type),
                        new SqlCeParameter("sinceBeforeTimestampUTC", sinceTimestampUTC)
                        );
                }
                return retVal;
            }
        }

        /// <summary>
        /// Drop from repository
        /// </summary>
        public void DropOlderData(string type, DateTime sinceBeforeTimestampUTC)
        {
            using (ObvilinLocalDBContext context = this._repositoryFactory.Invoke())
            {
                // Loads every matching row and removes them one by one through the context, unlike
                // the single DELETE statement in the Get methods; nothing is written until
                // SaveChanges.
                LocalDatabase.ArchiveData[] olderData = context.ArchiveDatas.Where(ad => ad.Type == type && ad.Timestamp < sinceBeforeTimestampUTC).ToArray();

                foreach (LocalDatabase.ArchiveData badData in olderData)
                {
                    context.ArchiveDatas.Remove(badData);
                }

                context.SaveChanges();
            }
        }

        /// <summary>
        /// Store to repository
        /// </summary>
        public void Archive(ArchiveData[] data)
        {
            using (ObvilinLocalDBContext context = this._repositoryFactory.Invoke())
            {
                // The Select is lazy, so each record is compressed only when the foreach below
                // enumerates it.
                IEnumerable<LocalDatabase.ArchiveData> storeData = data
                    .Select(ad =>
                    {
                        LocalDatabase.ArchiveData storeAD = new LocalDatabase.ArchiveData
                        {
                            ArchiveDataID = Guid.NewGuid(),
                            Type = ad.Type,
                            Timestamp = ad.TimestampUTC
                        };

                        using (MemoryStream memStream = new MemoryStream())
                        {
                            using (GZipStream gzipStream = new GZipStream(memStream, CompressionMode.Compress))
                            {
                                // The writer must be disposed before the gzip stream, and the gzip
                                // stream before ToArray, so that both flush and the gzip footer is
                                // written. ToArray still works on the MemoryStream after
                                // GZipStream has closed it.
                                using (XmlWriter writer = XmlWriter.Create(gzipStream, new XmlWriterSettings { Encoding = utf8NoBOM }  ))
                                {
                                    ad.WriteXML(writer);
                                }
                            }

                            storeAD.Payload = memStream.ToArray();
                        }

                        return storeAD;

                    });

                foreach (LocalDatabase.ArchiveData storeAD in storeData)
                {
                    context.ArchiveDatas.Add(storeAD);
                }

                context.SaveChanges();
            }
        }
        #endregion
    }
}
