using System;
using System.Collections;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Tvsu.Beans;
using Tvsu.Environment;
using Tvsu.Gur;
using Tvsu.Util.Log;
using Tvsu.Egather;
using Tvsu.Engine.DataBaseExceptions;

namespace Tvsu.Engine
{
	/// <summary>
	/// This class will serve as the data base
	/// using as persistence the file updates.ser
	/// </summary>
	public class DataBase
	{
		private const string dbFile = "updates.ser";
		const string SCHEMA229 = "PCDSchema2_29.xsd";
		const string SCHEMA230 = "PCDSchema2_30.xsd";
		const string SCHEMA230X = "PCDSchema2_30X.xsd";

		private TvsuLogger rendavanLogger = TvsuLogger.Instance;
		private static DataBase instance;
		/// <summary>
		/// Both maps are keyed by Id concatenated with Package.Version; for example, "ABC" and
		/// "1.0" give "ABC1.0". updateValuesTemp holds CANDIDATE and PICK_LIST entries, and
		/// updateValues holds every other status.
		/// </summary>
		private IDictionary updateValues;
        private IDictionary updateValuesTemp;
        private string dbDirectory = EnvironmentManager.GetAppDataFolder() + "session\\";
		
		private DataBase()
		{
		}
		
		public static DataBase Instance
		{
			get
			{
				// The first access builds the instance and loads it from disk. ShutDownDataBase
				// resets it to null, so the next access reloads the file.
				if (instance == null) 
				{
					instance = new DataBase();
					instance.InitializeDataBase();
				}
				return instance;
			}
		}

		/// <summary>
		/// Deletes the corrupted data base .ser file
		/// if it is not possible to generate the object
		///	that was serialized.
		/// </summary>
		private void RecoverDataBase(string file)
		{
			try
			{
				File.Delete(file);
			}
			catch (Exception ex)
			{
				rendavanLogger.Severe("Unable to delete the file" , ex);
			}
		}


		/// <summary>
		/// Loads the serialized data base
		/// </summary>
		/// <param name="file">The file that contains the serialization</param>
		private void LoadSerializedDataBase(FileStream file)
		{
			try
			{
				BinaryFormatter formatter = new BinaryFormatter();
				// SaveDatabase writes a two-item Hashtable[], and array covariance lets it be read
				// back as object[]. Index 0 is the main map and index 1 the temp map, matching the
				// order used in SaveDatabase.
				object[] obj = (object[])formatter.Deserialize(file);
				updateValues = (Hashtable)obj[0];
				updateValuesTemp = (Hashtable)obj[1];

				file.Close();

				//Load XML packages.
				LoadUpdateData();
			}
			catch (Exception ex)
			{
				rendavanLogger.Severe("An error ocurred while loading the data base" , ex);
				//Close the previous file to avoid an exception			
				if (file != null) 
				{	
					file.Close();
				}
				// A file that cannot be read is deleted, so the next start begins empty instead of
				// failing on the same file again.
				RecoverDataBase(file.Name);
			}
		}

		/// <summary>
		/// This class will initialize the global Hashtables, that will
		/// constitute the in memory data base.
		/// If the file of the data base exists and it can be deserialized
		/// the content of the Hashtables will be de-serialized too.
		/// </summary>
		private void InitializeDataBase()
		{
			rendavanLogger.Info("Initializing the DataBase from file: " + dbFile);
			try
			{
				updateValues = new Hashtable();
				updateValuesTemp = new Hashtable();

                if (!Directory.Exists(dbDirectory))
                {
                    Directory.CreateDirectory(dbDirectory);
                }

                // OpenOrCreate leaves an empty file on first run. An empty file returns early,
                // which skips the pending-install check and the deferred expiry.
                FileStream file = new FileStream(dbDirectory + dbFile,FileMode.OpenOrCreate);

                if(file.Length > 0)
                {
                 LoadSerializedDataBase(file);
                }
                else 
                {
                    file.Close();
                    return;
                }

                // Candidates restored from the file are dropped before anything else reads the
                // maps, so temp entries never outlive a session.
                CleanDatabase();

                //Update the status of all update that are in INSTALL_PENDING
                IList updatesPending = GetUpdateWithStatus(UpdateStatus.INSTALL_PENDING);
                if(updatesPending.Count > 0)
                {
                    GUR2 gur = new GUR2();
                    EgatherParser eparser = EgatherManager.Egather;
                    string currpath;
                    foreach(Update update in updatesPending)
                    {
                        //We need to change the application path if a reboot occurred.
                        currpath = System.Environment.CurrentDirectory;
                        // Detection is evaluated with the update's LocalPath as the current
                        // directory, and the previous directory is restored after each update.
                        System.Environment.CurrentDirectory = update.LocalPath;
                        gur.SetXmlDescriptor(update);
                        gur.EGatherParser = eparser;
                        // An install left pending, for example across a reboot, is settled by
                        // re-running its detection. True marks it INSTALL_SUCCESSFUL and false
                        // marks it INSTALL_FAILED.
                        if(gur.EvaluateDetectInstall())
                            ChangeStatus(update,UpdateStatus.INSTALL_SUCCESSFUL);
                        else
                            ChangeStatus(update,UpdateStatus.INSTALL_FAILED);

                        System.Environment.CurrentDirectory = currpath;
                    }

             }

            //after we erase the update decide to move from deferred status to expired staus
               ChangeDeferredStatus();
		
     		}
			catch (Exception ex)
			{
				rendavanLogger.Severe("The database could not be initialized." , ex);
				throw;
			}
		}

		/// <summary>
		/// Saves the data base
		/// </summary>
		private void SaveDatabase()
		{
			FileStream dbFileStream = null;
			try
			{
				// The order must match LoadSerializedDataBase: main map first, temp map second.
				Hashtable[] objArr = {(Hashtable)updateValues,(Hashtable)updateValuesTemp};
				// FileMode.Create truncates, so each save replaces the whole file. Errors are
				// logged, not thrown.
				dbFileStream = new FileStream(dbDirectory + dbFile,FileMode.Create);
				BinaryFormatter formatter = new BinaryFormatter();
				formatter.Serialize(dbFileStream,objArr);
			}	
			catch (Exception ex)
			{
				rendavanLogger.Severe("Error saving the database" , ex);
			}
			finally
			{
				if (dbFileStream != null) 
				{
					dbFileStream.Close();
				}
			}
		}

		/// <summary>
		/// Saves the actual in memory data base into the
		/// data base file.
		/// </summary>
		public void ShutDownDataBase()
		{
			rendavanLogger.Logger.Log(Telrevex.Util.Log.Level.Info, "Shutting down the DataBase, saving any data into file: " + dbFile);
			try
			{
				// Clearing temp and dropping Package data before saving keeps both out of the
				// file. Packages are reloaded from their XML by LoadUpdateData on the next start.
				CleanDatabase();
				DeleteUpdateXmlInformation();
				SaveDatabase();
			}
			catch (Exception ex)
			{
				rendavanLogger.Severe("Error shutting down the database" , ex);
			}
			finally
			{
				// This is nulled even if saving failed, so the next Instance access reloads from
				// disk.
				instance = null;
			}
		}

		/// <summary>
		/// Adds the given update info into the data base
		/// </summary>
		/// <param name="updateInfo">The update to add</param>
		/// <exception cref="Tvsu.Engine.DataBaseExceptions.UpdateStatusNotSupportedException">Thrown in case the status id not supported</exception>
		/// <exception cref="System.ArgumentNullException">Thrown in case the update is null</exception>
		public void Add(Update updateInfo)
		{
            if (updateInfo == null)
                throw new ArgumentNullException("The update information cannot be null");

            // Only CANDIDATE may be added. A duplicate key keeps the first entry, and the file is
            // still saved.
            if (updateInfo.Status == UpdateStatus.CANDIDATE)
            {                
                if (!updateValuesTemp.Contains((updateInfo.Id) + (updateInfo.Package.Version)))
                {
                    updateValuesTemp.Add((updateInfo.Id) + (updateInfo.Package.Version), updateInfo);
                }
            }
            else
            {
                throw new UpdateStatusNotSupportedException("The status '" + updateInfo.Status + "' is not supported");
            }

			SaveDatabase();
		}

		/// <summary>
		/// Deletes the given update info from the data base
		/// </summary>
		/// <param name="updateInfo">The update to delete</param>
		public void Delete(Update updateInfo)
		{
            if (updateInfo == null) return;
            // The map is chosen by the status of the passed object, not by that of the stored
            // entry.
            if(updateInfo.Status == UpdateStatus.CANDIDATE || updateInfo.Status == UpdateStatus.PICK_LIST)
            {
                updateValuesTemp.Remove((updateInfo.Id) + (updateInfo.Package.Version));
            }
            else
            {
                updateValues.Remove((updateInfo.Id) + (updateInfo.Package.Version));
            }
			SaveDatabase();
		}

        public void CleanDatabase()
        {
            updateValuesTemp.Clear();         
		}

		public void ChangeStatus(Update updateInfo, UpdateStatus status)
		{
            if (updateInfo == null)
                throw new ArgumentNullException("The update information cannot be null");
            // There are three cases. A stored candidate moving to another status leaves temp for
            // the main map. A main entry moving back to CANDIDATE or PICK_LIST goes to temp.
            // Otherwise the status changes in place. An update in neither map is left unchanged
            // and nothing is saved.
            if (updateValuesTemp.Contains((updateInfo.Id) + (updateInfo.Package.Version)))
            {
                UpdateStatus updateLocalStatus = ((Update)updateValuesTemp[updateInfo.Id + (updateInfo.Package.Version)]).Status;
                if (status != UpdateStatus.CANDIDATE && status != UpdateStatus.PICK_LIST)
                {
                    ((Update)updateValuesTemp[updateInfo.Id + (updateInfo.Package.Version)]).Status = status;
                    updateInfo.Status = status;
                    if (status == UpdateStatus.DEFERRED)
                    {
                        // DeferredDate holds ticks, and ChangeDeferredStatus measures expiry from
                        // it.
                        updateInfo.DeferredDate = DateTime.Now.Ticks;
                    }
                    if (updateValues.Contains((updateInfo.Id) + (updateInfo.Package.Version)))
                    {
                        updateValues.Remove((updateInfo.Id) + (updateInfo.Package.Version));
                    }
                    // The caller's object, not the stored one, is what goes into the main map.
                    updateValues.Add((updateInfo.Id) + (updateInfo.Package.Version), updateInfo);
                    updateValuesTemp.Remove((updateInfo.Id) + (updateInfo.Package.Version));
                }
                else
                {
                    //check if the update existed before and was declined.
                    if (updateValues.Contains((updateInfo.Id) + (updateInfo.Package.Version)))
                        ManageDeclined(updateInfo);
                    else
                    {
                        ((Update)updateValuesTemp[updateInfo.Id + (updateInfo.Package.Version)]).Status = status;
                        updateInfo.Status = status;
                    }
                }
                SaveDatabase();
            }
            else 
            {                               
                if (updateValues.Contains((updateInfo.Id) + (updateInfo.Package.Version)))
                {               
                    if (status == UpdateStatus.CANDIDATE || status == UpdateStatus.PICK_LIST) 
                    {
                        ((Update)updateValues[updateInfo.Id + (updateInfo.Package.Version)]).Status = status;
                        updateInfo.Status = status;
                        if (updateValuesTemp.Contains((updateInfo.Id) + (updateInfo.Package.Version)))
                        {
                            updateValuesTemp.Remove((updateInfo.Id) + (updateInfo.Package.Version));
                        }
                        updateValuesTemp.Add((updateInfo.Id) + (updateInfo.Package.Version), updateInfo);
                        updateValues.Remove((updateInfo.Id) + (updateInfo.Package.Version));
                    }
                    else
                    {
                        if(status == UpdateStatus.DEFERRED)
                        {
                             ((Update)updateValues[updateInfo.Id + (updateInfo.Package.Version)]).DeferredDate = DateTime.Now.Ticks;
                        }
                        ((Update)updateValues[updateInfo.Id + (updateInfo.Package.Version)]).Status = status;
                        updateInfo.Status = status;
                    }
                    SaveDatabase();
                }
            }
		}

		/// <summary>
		/// if a declined update exisited in the database earlier, delete the existing and add the this updates
		/// if not only donothing.
		/// </summary>
		/// <param name="updateInfo">The update to delete</param>
		private void ManageDeclined(Update updateInfo)
		{
			try
			{
				// Only an earlier copy marked DECLINED is removed. Any failure here, such as a
				// missing entry, is ignored.
				if (((Update)updateValues[updateInfo.Id + (updateInfo.Package.Version)]).Status == UpdateStatus.DECLINED)
				{
					updateValues.Remove(updateInfo.Id +(updateInfo.Package.Version));					
				}
			}
			catch(Exception)
			{
			}
		}


		/// <summary>
		/// Makes the transition for a deferred update to expire if timespan has elapsed.
		/// </summary>
		public void ChangeDeferredStatus()
		{

			// GetUpdateWithStatus returns a new list of clones, so ChangeStatus can change the
			// maps while this loops.
			IList deferredUpdates = GetUpdateWithStatus(UpdateStatus.DEFERRED);
			DateTime dateUpdateExpDeferred;
			
			foreach (Update deferUpd in deferredUpdates)
			{
				dateUpdateExpDeferred = new DateTime(deferUpd.DeferredDate);
				// An update expires once DeferredDate plus Valid_TimeSpan days lies in the past;
				// for example, an update deferred on day 1 with "7" expires after day 8. A
				// non-numeric Valid_TimeSpan makes Double.Parse throw.
				if(DateTime.Compare(dateUpdateExpDeferred.AddDays(Double.Parse(EnvironmentManager.Instance.Valid_TimeSpan)),DateTime.Now) < 0) 
					ChangeStatus(deferUpd,UpdateStatus.EXPIRED);
		    }

		}
		
		/// <summary>
		/// Deletes all the updates that have been marked as expired
		/// or not supported
		/// </summary>
		public void DeleteExpiredAndNotSupportedUpdates()
		{
			try
			{
				IList expiredUpdates = GetUpdateWithStatus(UpdateStatus.EXPIRED);
				IList notSupportedUpdates = GetUpdateWithStatus(UpdateStatus.NOT_SUPPORTED);
				// Both lists are built before any Delete, since Delete removes from the same map.
				ArrayList allList = new ArrayList(expiredUpdates);
				allList.AddRange(notSupportedUpdates);

				foreach(Update update in allList)
				{
					this.Delete(update);
				}
			}
			catch (Exception ex)
			{
				rendavanLogger.Severe("Cannot delete expired and not supported updates" , ex);
			}
		}

		/// <summary>
		/// This methods allows to change the installation date of an update
		/// </summary>
		/// <param name="updateInfo">The update information that identifies the package</param>
		public void ChangeInstallDate(Update updateInfo)
		{

			// Only main-map entries take a new date; others are ignored without saving.
			if(updateValues.Contains((updateInfo.Id) + (updateInfo.Package.Version))) 
			{
				rendavanLogger.Info(" Change install date to: " + updateInfo.InstallDate);
				((Update)updateValues[updateInfo.Id + (updateInfo.Package.Version)]).InstallDate = updateInfo.InstallDate;
				SaveDatabase();
			}
		}

		/// <summary>
		/// Gets the information of a given update
		/// </summary>
		/// <param name="updateInfo">The update information that identifies the package</param>
		/// <returns></returns>
		public Update GetUpdate(Update updateInfo)
		{
			if (updateInfo == null)
				throw new ArgumentNullException("The update information cannot be null");

			Update returnValue = null;
            // The temp map is checked first, so a key present in both resolves to the candidate
            // entry.
            if (updateValuesTemp.Contains((updateInfo.Id) + (updateInfo.Package.Version)))
            {
                returnValue = updateValuesTemp[updateInfo.Id + (updateInfo.Package.Version)]as Update;
            }
            else if (updateValues.Contains((updateInfo.Id) + (updateInfo.Package.Version)))
            {
                returnValue = updateValues[updateInfo.Id + (updateInfo.Package.Version)]as Update;
            }

            if (returnValue == null) throw new UpdateNotFoundException("The update " + updateInfo +
                    "' was not found in the database");

			// A clone is returned, so edits by the caller reach the database only through
			// ChangeStatus or ChangeInstallDate.
			return returnValue.CloneUpdate();
		}

		/// <summary>
		/// It returns all the updates that match with a certain status
		/// </summary>
		/// <param name="status">The status</param>
		/// <returns>The list of updates that have the same status</returns>
		public IList GetUpdateWithStatus(UpdateStatus status)
		{		
			IList sortedUpdates = new ArrayList();
			IDictionary sortList = new Hashtable();
			
			if(status == UpdateStatus.CANDIDATE || status == UpdateStatus.PICK_LIST)
			{
				sortList = updateValuesTemp;
			}
			else
			{
				sortList = updateValues;
			}

			foreach (DictionaryEntry entry in sortList)
			{
				Update update = (Update) entry.Value;
				if (update.Status == status) 
				{				
                        // Clones are returned, so callers may edit the results without touching
                        // stored entries.
                        sortedUpdates.Add(update.CloneUpdate());						
				}
			}
			return (sortedUpdates);
		}

		/// <summary>
		/// Loads the package data into the update objects
		/// </summary>
		public void LoadUpdateData()
		{
			//Null values
			if (updateValues == null) 
			{
				rendavanLogger.Info("There is no data to load");
				return;					
			}

            //If the file does not exist, we remove it from the database
            IList deleteList = new ArrayList();
			
			IDictionary sortList = new Hashtable();
			sortList = updateValues;
			
			foreach (DictionaryEntry entry in sortList)
			{
                Update update = (Update)entry.Value;

                if (update != null)
                {
                    try
                    {
                        string xmlFilePath = update.LocalPath + update.FileName;

                        // Entries whose XML file is gone, or whose path is shorter than two
                        // characters, are collected here. They are removed after the loop, since
                        // removing from a Hashtable while enumerating it throws.
                        if (xmlFilePath == null || xmlFilePath.Trim().Length < 2 || (!(File.Exists(xmlFilePath))))
                        {
                            deleteList.Add(entry);
                        }
                        else
                        {
                            rendavanLogger.Severe("Loading the Update: " + xmlFilePath);
                            Telrevex.XmlPackageProcessor.PackageProcessor pp = new Telrevex.XmlPackageProcessor.PackageProcessor();
                            pp.File = xmlFilePath;
                            pp.LoadFromFile();
                            if (pp.Package != null)
                            {
                                string schemaType;
                                // "200" shares the 2.29 schema. An unknown version leaves the
                                // schema as the install directory alone.
                                switch (pp.Package.PCDDescriptorVersion.ToUpper())
                                {
                                    case "200":
                                        schemaType = SCHEMA229;
                                        break;
                                    case "229":
                                        schemaType = SCHEMA229;
                                        break;
                                    case "230":
                                        schemaType = SCHEMA230;
                                        break;
                                    case "230X":
                                        schemaType = SCHEMA230X;
                                        break;
                                    default:
                                        schemaType = "";
                                        break;
                                }
                                pp.Schema = EnvironmentManager.InstallDirectory + schemaType;
                            }
                            // Package is replaced even when loading gave null.
                            update.Package = pp.Package;
                        }
                    }
                    catch (Exception ex)
                    {
                        rendavanLogger.Severe("Unable to load the update" + update.LocalPath + update.FileName, ex);
                    }
                }
			}

            //delete the entries 
            foreach (DictionaryEntry entryDelete in deleteList)
			{
				updateValues.Remove(entryDelete.Key);
			}

		}

		private void DeleteUpdateXmlInformation()
		{
            //To save memory
			IDictionary sortList = new Hashtable();
			Update update;
			sortList = updateValues;
			
			foreach (DictionaryEntry entry in sortList)
			{
				update = (Update) entry.Value;
				if (update != null)
				{
					rendavanLogger.Severe("Processing the Update: " + update.Id);
					// Dropping the package keeps it out of the serialized file. The entry itself
					// stays in the map.
					update.Package = null;
				}
			}

		}

		/// <summary>
		/// This method will be used to resume the status of a stopped update once
		/// the background service has started and the updates are being re-loaded
		/// </summary>
		/// <param name="updArr"></param>
		public void ReloadUpdates(Update[] updArr)
		{
			foreach (Update update in updArr)
			{
				// Existing keys are kept, and nothing is saved here.
				if(!updateValues.Contains((update.Id) + (update.Package.Version)))
				{
					updateValues.Add((update.Id) + (update.Package.Version),update);
				}
			}
		}
        /// <summary>
        /// deletes the updates that were in paused state
        /// </summary>
        public void DeletePauseUpdates()
        {
            try
            {
                IList pausedUpdates = GetUpdateWithStatus(UpdateStatus.INSTALL_PAUSE_CANCEL);
                IList pausedDeferredUpdates = GetUpdateWithStatus(UpdateStatus.INSTALL_PAUSE_CANCEL_DEFERRED);
                ArrayList allList = new ArrayList(pausedUpdates);
                allList.AddRange(pausedDeferredUpdates);

                foreach (Update update in allList)
                {
                    // Paused updates go back to PICK_LIST. This moves them from the main map into
                    // temp rather than removing them.
                    ChangeStatus(update, UpdateStatus.PICK_LIST);
                }
            }
            catch (Exception ex)
            {
                rendavanLogger.Severe("Cannot delete paused updates", ex);
            }
        }

    }
}
