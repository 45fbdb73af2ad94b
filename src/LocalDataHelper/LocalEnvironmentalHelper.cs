using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PrisaNex.Model;
using System.Collections.ObjectModel;
using rentaLix;

namespace PrisaNex.LocalDataHelper
{
    /// <summary>
    /// Wraps the app's local SQLite store. Failures are reported by return value, not by exception:
    /// inserts return 0, reads return null and row deletes return -1. Callers must tell a null read
    /// (failure) from an empty list (no rows).
    /// </summary>
    public class LocalEnvironmentalHelper
    {
        /// <summary>
        /// Add my possession list in Local Db to prvent tried on server
        /// </summary>
        /// <param name="obj"></param>
        public async Task<int> Add_MyPossessionsList_InLocalDb(List<MyPossessionsListModel> obj)
        {
            try
            {
                // InsertAllAsync returns the inserted row count, so 0 here means either an empty
                // list or a caught failure.
                return await App.Database.InsertAllAsync(obj);
            }
            catch (Exception)
            {
                return 0;
            }
        }


        /// <summary>
        /// Get my possession list in Local Db to prvent tried on server
        /// </summary>
        public async Task<List<MyPossessionsListModel>> Get_MyPossessionsList_FromLocalDB()
        {
            try
            {
                // An empty table gives an empty list, not null.
                return await App.Database.Table<MyPossessionsListModel>().ToListAsync();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Delete local db my possessions list
        /// </summary>
        public async Task<int> Delete_MyPossessionsList_FromLocalDB()
        {
            // Unlike the other methods this has no catch, so a database error reaches the caller
            // as an exception.
            return await App.Database.DeleteAllAsync<MyPossessionsListModel>();
        }

        /// <summary>
        /// Add Pet
        /// </summary>
        /// <param name="obj"></param>
        public async Task<int> Add_Pet_InLocalDb(SaveHorseModel obj)
        {
            try
            {
                // A second insert with a PrimaryID that is already stored breaks the primary key,
                // throws, and comes back as 0.
                return await App.Database.InsertAsync(obj);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Get all Pet List from Local Db
        /// </summary>
        public async Task<List<SaveHorseModel>> Get_PetList_FromLocalDB()
        {
            try
            {
                return await App.Database.Table<SaveHorseModel>().ToListAsync();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Search the pet details on the basis of local guid
        /// </summary>
        /// <param name="Gid"></param>
        public async Task<SaveHorseModel> Search_Pet_FromLocalDB(Guid? Gid)
        {
            try
            {
                // Matches on PrimaryID. Returns null both when no row matches and when the query
                // fails.
                return await App.Database.Table<SaveHorseModel>()
                                         .Where(i => i.PrimaryID == Gid)
                                         .FirstOrDefaultAsync();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Delete pet from Local Db
        /// </summary>
        /// <param name="guid"></param>
        public async Task<int> Delete_Pet_FromLocalDB(Guid? guid)
        {
            try
            {
                // Deletes by primary key. Returns 0 when no row has that key and -1 only on
                // failure.
                return await App.Database.DeleteAsync<SaveHorseModel>(guid);
            }
            catch (Exception)
            {
                return -1;
            }
        }


        /// <summary>
        /// Add Tack
        /// </summary>
        /// <param name="obj"></param>
        public async Task<int> Add_Tack_InLocalDb(SaveTackModel obj)
        {
            try
            {
                return await App.Database.InsertAsync(obj);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Get all Tack List from Local Db
        /// </summary>
        public async Task<List<SaveTackModel>> Get_TackList_FromLocalDB()
        {
            try
            {
                return await App.Database.Table<SaveTackModel>().ToListAsync();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Search the tack details on the basis of local guid
        /// </summary>
        /// <param name="Gid"></param>
        public async Task<SaveTackModel> Search_Tack_FromLocalDB(Guid? Gid)
        {
            try
            {
                return await App.Database.Table<SaveTackModel>()
                                         .Where(i => i.PrimaryID == Gid)
                                         .FirstOrDefaultAsync();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Delete tack from Local Db
        /// </summary>
        /// <param name="guid"></param>
        public async Task<int> Delete_Tack_FromLocalDB(Guid? guid)
        {
            try
            {
                // As with the pet delete, 0 means no matching key and -1 means failure.
                return await App.Database.DeleteAsync<SaveTackModel>(guid);
            }
            catch (Exception)
            {
                return -1;
            }
        }

        public async Task<int> Add_PetTypeList_InLocalDb(ObservableCollection<ItemModel> obj)
        {
            try
            {
                // Inserts every item of the collection as its own ItemModel row.
                return await App.Database.InsertAllAsync(obj);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        public async Task<List<ItemModel>> Get_PetTypeList_FromLocalDb()
        {
            try
            {
                return await App.Database.Table<ItemModel>().ToListAsync();
            }
            catch (Exception)
            {
                return null;
            }
        }

        public async Task<List<ItemModel>> Search_offline_GetPossessionsType(int type)
        {

            try
            {

                // Returns an empty list when no item has this Type.
                return await App.Database.Table<ItemModel>().Where(i => i.Type == type).ToListAsync();
            }
            catch (Exception)
            {
                return null;
            }
        }


        /// <summary>
        /// Add index in Local Db to prvent tried on server
        /// </summary>
        /// <param name="obj"></param>
        public async Task<int> Add_Index_InLocalDb(LocalDBIndexModel obj)
        {
            try
            {
                // Single-row insert. A failure comes back as 0, the same value as inserting
                // nothing.
                return await App.Database.InsertAsync(obj);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Get index in Local Db to prvent tried on server
        /// </summary>
        public async Task<List<LocalDBIndexModel>> Get_Index_FromLocalDB()
        {
            try
            {
                return await App.Database.Table<LocalDBIndexModel>().ToListAsync();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Delete index from Local Db
        /// </summary>
        /// <param name="guid"></param>
        public async Task<int> Delete_IndexRow_FromLocalDB(Guid? guid)
        {
            try
            {
                // 0 means no row had that key; -1 means the delete failed.
                return await App.Database.DeleteAsync<LocalDBIndexModel>(guid);
            }
            catch (Exception)
            {
                return -1;
            }
        }
    }
}
