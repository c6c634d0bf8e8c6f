/*
 * Manages AutoCAD named groups in the working database's group dictionary: creating groups by
 * name, adding one or many entities, finding an entity's group and its members, renaming or moving
 * membership, toggling selectability and erasing empty groups. Membership is found from the entity
 * side through its persistent reactor ids, since a group registers itself as a persistent reactor
 * on its members. Most lookups take the first reactor that is a Group, while two look only at the
 * first reactor. Methods without a Transaction parameter start their own transaction, and some
 * also lock the active document. Methods taking a Transaction leave commit or abort to the caller.
 * Errors in the add methods are caught and written to the active editor rather than rethrown.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.GraphicsInterface;
using Host;

namespace AcadGroups
{
    /// <summary>
    /// Holds no state; whenever a method needs the group dictionary it takes it from
    /// PluginSettings.GetWorkingDatabase().
    /// </summary>
    internal static class GroupHelper
    {
        #region GROUP的创建

        /// <summary>
        /// 添加地图组, 若该组不存在则创建
        /// </summary>
        /// <param name="groupName"></param>
        public static void EnsureGroupExists(string groupName)
        {
            // Runs in its own transaction, so the new group is committed before any later
            // transaction asks for it by name, which AddEntityToGroup and AddEntitiesToGroup rely
            // on.
            using (Transaction aTrans = PluginSettings.GetWorkingDatabase().TransactionManager.StartTransaction())
            {
                DBDictionary aGroup = aTrans.GetObject(PluginSettings.GetWorkingDatabase().GroupDictionaryId, OpenMode.ForWrite) as DBDictionary;

                // HasGroup compares keys by exact string equality; if the name exists nothing is
                // created, so calling this twice with one name is harmless.
                if (!HasGroup(groupName, aGroup))
                {
                    // 如果没有该组，则创建一个组
                    Group aNewGroup = new Group();
                    // SetAt stores the new, empty group under groupName; the dictionary key is
                    // what the other methods look the group up by.
                    aGroup.SetAt(groupName, aNewGroup);
                    aNewGroup.Dispose();
                }

                // Commit is reached on both branches, so when the group already exists the
                // transaction commits without changes.
                aTrans.Commit();
                aGroup.Dispose();
            }
        }

        /// <summary>
        /// Same as EnsureGroupExists but inside the caller's transaction: nothing is committed
        /// here, so the new group becomes permanent only if the caller commits, and later GetObject
        /// calls in that transaction can already find it.
        /// </summary>
        public static void EnsureGroupInTransaction(string groupName, Transaction transaction)
        {
            DBDictionary aGroup = transaction.GetObject(PluginSettings.GetWorkingDatabase().GroupDictionaryId, OpenMode.ForWrite) as DBDictionary;

            // Uses the dictionary's own Contains instead of the key scan in HasGroup.
            if (!aGroup.Contains(groupName))
            {
                // 如果没有该组，则创建一个组
                Group aNewGroup = new Group();
                aGroup.SetAt(groupName, aNewGroup);
                aNewGroup.Dispose();
            }
            aGroup.Dispose();
        }

        /// <summary>
        /// Returns groupName unchanged if it is free; otherwise it tries resource string 10872
        /// followed by 2, 3 and so on until a key is free. Example: groupName taken and
        /// resource+"2" taken, so num reaches 3 and resource+"3" is returned. It creates no group,
        /// so the name is only reserved once a caller creates it.
        /// </summary>
        public static string GetUniqueGroupName(string groupName, Transaction transaction)
        {
            int num = 1;
            DBDictionary aGroup = transaction.GetObject(PluginSettings.GetWorkingDatabase().GroupDictionaryId, OpenMode.ForWrite) as DBDictionary;
            while (aGroup.Contains(groupName))
            {
                num++;
                // After the first miss, candidates no longer contain the caller's name; they are
                // built only from the resource string and the counter.
                groupName = StringResources.StringResources.GetString(10872).ToString() + num.ToString();
            }
            aGroup.Dispose();
            return groupName;
        }

        /// <summary>
        /// 将实体添加到指定地图组
        /// </summary>
        /// <param name="entityId"></param>
        /// <param name="groupName"></param>
        public static void AddEntityToGroup(ObjectId entityId, string groupName)
        {
            // An empty name, a null id or an erased entity make the call a no-op with no message.
            if (string.IsNullOrEmpty(groupName) || entityId.IsNull || entityId.IsErased)
                return;

            // The lock covers both the EnsureGroupExists transaction and the one below; it is
            // disposed on the success path and, separately, in the catch.
            DocumentLock aDocLock = PluginSettings.GetActiveDocument().LockDocument();
            try
            {
                // 添加组名
                EnsureGroupExists(groupName);

                // A second transaction: the group was already committed by EnsureGroupExists, so
                // GetAt below finds it.
                using (Transaction aTrans = PluginSettings.GetWorkingDatabase().TransactionManager.StartTransaction())
                {

                    Entity aEntity = aTrans.GetObject(entityId, OpenMode.ForWrite) as Entity;

                    ObjectId aGroupId = (aTrans.GetObject(PluginSettings.GetWorkingDatabase().GroupDictionaryId, OpenMode.ForWrite) as DBDictionary).GetAt(groupName);

                    Group aGroup = aTrans.GetObject(aGroupId, OpenMode.ForWrite) as Group;

                    // Has keeps repeated calls for the same entity from appending it again.
                    if (!aGroup.Has(aEntity))
                    {
                        aGroup.Append(aEntity.Id);
                    }
                    // If anything above throws, Commit is skipped and disposing the transaction
                    // rolls the append back; a group created by EnsureGroupExists stays, because
                    // it was committed separately.
                    aTrans.Commit();
                    aGroup.Dispose();
                }
                aDocLock.Dispose();
            }
            catch (System.Exception ex)
            {
                aDocLock.Dispose();
                // Failures go to the command line as resource string 10880 plus the exception
                // message and are not rethrown, so the caller gets no signal of failure.
                PluginSettings.GetActiveEditor().WriteMessage(StringResources.StringResources.GetString(10880).ToString() + ex.Message);
            }
        }

        /// <summary>
        /// 在给定事务中将实体添加到指定地图组
        /// </summary>
        /// <param name="entityId"></param>
        /// <param name="groupName"></param>
        /// <param name="transaction"></param>
        public static void AddEntityToGroupInTransaction(ObjectId entityId, string groupName, Transaction transaction)
        {
            // Same preconditions as AddEntityToGroup, but no document lock is taken and nothing is
            // committed; both are the caller's concern.
            if (string.IsNullOrEmpty(groupName) || entityId.IsNull || entityId.IsErased)
                return;

            try
            {
                // 添加组名
                EnsureGroupInTransaction(groupName, transaction);

                Entity aEntity = transaction.GetObject(entityId, OpenMode.ForWrite) as Entity;

                ObjectId aGroupId = (transaction.GetObject(PluginSettings.GetWorkingDatabase().GroupDictionaryId, OpenMode.ForWrite) as DBDictionary).GetAt(groupName);

                Group aGroup = transaction.GetObject(aGroupId, OpenMode.ForWrite) as Group;

                if (!aGroup.Has(aEntity))
                {
                    aGroup.Append(aEntity.Id);
                }

                aGroup.Dispose();
            }
            catch (System.Exception ex)
            {
                // The exception is swallowed, so the caller's transaction stays open and a later
                // commit by the caller keeps whatever succeeded before the failure, such as a
                // newly created empty group.
                PluginSettings.GetActiveEditor().WriteMessage(StringResources.StringResources.GetString(10890).ToString() + ex.Message);
            }
        }

        /// <summary>
        /// Always puts the entity into a group that did not exist before: if groupName is taken it
        /// is replaced by resource string 10900 plus a counter starting at 2, as in
        /// GetUniqueGroupName, and a group is then created under that name in the caller's
        /// transaction.
        /// </summary>
        public static void AddEntityToNewGroup(ObjectId entityId, string groupName, Transaction transaction)
        {
            if (string.IsNullOrEmpty(groupName) || entityId.IsNull || entityId.IsErased)
                return;

            try
            {
                int num = 1;
                DBDictionary aGroup = transaction.GetObject(PluginSettings.GetWorkingDatabase().GroupDictionaryId, OpenMode.ForWrite) as DBDictionary;
                while (aGroup.Contains(groupName))
                {
                    num++;
                    groupName = StringResources.StringResources.GetString(10900).ToString() + num.ToString();
                }
                // After the loop the name is free, so this branch always runs and the group is
                // always new.
                if (!aGroup.Contains(groupName))
                {
                    // 如果没有该组，则创建一个组
                    Group aNewGroup = new Group();
                    aGroup.SetAt(groupName, aNewGroup);
                    aNewGroup.Dispose();
                }
                aGroup.Dispose();

                // The group was just created with no members, so the Has check below always lets
                // the append through.
                Entity aEntity = transaction.GetObject(entityId, OpenMode.ForWrite) as Entity;

                ObjectId aGroupId = (transaction.GetObject(PluginSettings.GetWorkingDatabase().GroupDictionaryId, OpenMode.ForWrite) as DBDictionary).GetAt(groupName);

                Group aGroup2 = transaction.GetObject(aGroupId, OpenMode.ForWrite) as Group;

                if (!aGroup2.Has(aEntity))
                {
                    aGroup2.Append(aEntity.Id);
                }

                aGroup2.Dispose();
            }
            catch (System.Exception ex)
            {
                // As in the other add methods, the error is only reported; the caller's
                // transaction is neither committed nor aborted here.
                PluginSettings.GetActiveEditor().WriteMessage(StringResources.StringResources.GetString(10908).ToString() + ex.Message);
            }
        }

        /// <summary>
        /// 将实体组添加到指定组的方法
        /// </summary>
        /// <param name="entityIds"></param>
        /// <param name="groupName"></param>
        public static void AddEntitiesToGroup(ObjectId[] entityIds, string groupName)
        {
            // Only the name is checked; the ids are not, so a null or erased id throws inside the
            // loop and ends in the catch.
            if (string.IsNullOrEmpty(groupName))
                return;

            DocumentLock aDocLock = PluginSettings.GetActiveDocument().LockDocument();

            try
            {
                // 添加组名
                EnsureGroupExists(groupName);

                // All ids are appended in one transaction, so one failing id leaves none of them
                // added, though the group itself was already committed by EnsureGroupExists. An
                // empty array commits nothing new and leaves an empty group.
                using (Transaction aTrans = PluginSettings.GetWorkingDatabase().TransactionManager.StartTransaction())
                {

                    ObjectId aGroupId = (aTrans.GetObject(PluginSettings.GetWorkingDatabase().GroupDictionaryId, OpenMode.ForWrite) as DBDictionary).GetAt(groupName);

                    Group aGroup = aTrans.GetObject(aGroupId, OpenMode.ForWrite) as Group;


                    foreach (ObjectId item in entityIds)
                    {
                        // Each entity is opened ForWrite; one already in the group is skipped by
                        // Has.
                        Entity aEntity = aTrans.GetObject(item, OpenMode.ForWrite) as Entity;

                        if (!aGroup.Has(aEntity))
                        {
                            aGroup.Append(aEntity.Id);
                        }
                    }

                    aTrans.Commit();
                    aGroup.Dispose();
                }
                aDocLock.Dispose();
            }
            catch (System.Exception ex)
            {
                aDocLock.Dispose();
                PluginSettings.GetActiveEditor().WriteMessage(StringResources.StringResources.GetString(10918).ToString() + ex.Message);
            }
        }

        #endregion

        #region GROUP辅助方法
        /// <summary>
        /// 获取实体具有的pstReactor,即地图组的ObjectId
        /// </summary>
        /// <param name="entityId"></param>
        /// <returns></returns>
        public static ObjectId GetFirstGroupId(ObjectId entityId)
        {
            // Returns the id of the first persistent reactor of the entity that is a Group, or
            // ObjectId.Null if there is none; further groups holding the entity are ignored.
            Group firstGroup = null;
            // Never committed: leaving the using block disposes the transaction, which aborts it,
            // so the ForWrite opens here change nothing.
            using (Transaction aTrans = PluginSettings.GetWorkingDatabase().TransactionManager.StartTransaction())
            {
                Entity aent = aTrans.GetObject(entityId, OpenMode.ForWrite) as Entity;
                ObjectIdCollection persref = aent.GetPersistentReactorIds();

                if ((persref != null) && (persref.Count > 0))
                {
                    // Persistent reactors can be objects other than groups, so each one is cast
                    // and non-groups are skipped.
                    foreach (var pid in persref)
                    {
                        Group aGroup = aTrans.GetObject(pid, OpenMode.ForWrite) as Group;
                        if (aGroup != null)
                        {
                            firstGroup = aGroup;
                            break;
                        }
                    }
                }
                if (firstGroup != null)
                {
                    // Only the ObjectId leaves the method, so the group object itself is not used
                    // after the transaction ends.
                    return firstGroup.Id;
                }
            }
            return ObjectId.Null;
        }

        /// <summary>
        /// 获取实体具有的pstReactor,即地图组中实体
        /// </summary>
        public static ObjectId[] GetFirstGroupEntityIds(ObjectId entityId)
        {
            // Returns null for a null id, when a transaction is already active, or when the entity
            // belongs to no group; otherwise the member ids of its first group.
            if (entityId.IsNull)
                return null;

            Group firstGroup = null;
            ObjectId[] resultids = null;

            if (PluginSettings.GetWorkingDatabase().TransactionManager.NumberOfActiveTransactions >= 1)   //返回当前事务的数量，仅当当前事务计数为零时调用此方法才是安全的
                return null;

            // The lock and transaction are taken only after the active-transaction check, so the
            // early return holds neither.
            DocumentLock aDocLock = PluginSettings.GetActiveDocument().LockDocument();
            using (Transaction aTrans = PluginSettings.GetWorkingDatabase().TransactionManager.StartTransaction())
            {
                Entity aent = aTrans.GetObject(entityId, OpenMode.ForRead) as Entity;
                ObjectIdCollection persref = aent.GetPersistentReactorIds();
                if ((persref != null) && (persref.Count > 0))
                {
                    foreach (var pid in persref)
                    {
                        Group aGroup = aTrans.GetObject(pid, OpenMode.ForRead) as Group;
                        if (aGroup != null)
                        {
                            firstGroup = aGroup;
                            // The member ids are read while the group is open; the ObjectId values
                            // remain usable after the transaction ends.
                            resultids = firstGroup.GetAllEntityIds();
                            break;
                        }
                    }
                }
                if (firstGroup != null)
                {
                    firstGroup.Dispose();
                }
            }
            // The lock is released only after the transaction has been disposed.
            aDocLock.Dispose();
            return resultids;
        }

        /// <summary>
        /// Only the first persistent reactor is examined: if it is not a Group the result is null
        /// even when a later reactor is one.
        /// </summary>
        public static ObjectId[] GetGroupEntityIdsOfEntity(ObjectId entityId, Transaction transaction)
        {
            if (entityId.IsNull)
                return null;


            ObjectId[] resultids = null;

            // The entity is opened ForWrite in the caller's transaction; if the id is not an
            // Entity the cast yields null and this line throws instead of returning null.
            ObjectIdCollection reactorIds = (transaction.GetObject(entityId, OpenMode.ForWrite) as Entity).GetPersistentReactorIds();
            if ((reactorIds != null) && (reactorIds.Count > 0))
            {
                ObjectId rid = reactorIds[0];
                Group aGroup = transaction.GetObject(rid, OpenMode.ForWrite) as Group;
                if (aGroup != null)
                {
                    resultids = aGroup.GetAllEntityIds();
                }
            }
            return resultids;
        }
        /// <summary>
        /// Same first-reactor rule as GetGroupEntityIdsOfEntity, for an entity the caller has
        /// already opened; the group is opened only ForRead.
        /// </summary>
        public static ObjectId[] GetGroupEntityIds(Entity entity, Transaction transaction)
        {
            ObjectId[] resultids = null;
            ObjectIdCollection reactorIds = entity.GetPersistentReactorIds();
            if ((reactorIds != null) && (reactorIds.Count > 0))
            {
                ObjectId rid = reactorIds[0];
                Group aGroup = transaction.GetObject(rid, OpenMode.ForRead) as Group;
                if (aGroup != null)
                {
                    resultids = aGroup.GetAllEntityIds();
                }
            }
            return resultids;
        }


        /// <summary>
        /// 切换所有地图组的可选择状态
        /// </summary>
        public static void ToggleGroupsSelectable()
        {
            // One switch for all groups: if at least one group is selectable, every group is made
            // unselectable; only when none is selectable are all made selectable. Example: group A
            // selectable and B not gives both unselectable; a second call makes both selectable.
            string mesg = "";
            bool ishave = false;
            using (Transaction trans = PluginSettings.GetWorkingDatabase().TransactionManager.StartTransaction())
            {
                DBDictionary groupDict = trans.GetObject(PluginSettings.GetWorkingDatabase().GroupDictionaryId, OpenMode.ForWrite) as DBDictionary;

                // The first pass only reads and stops at the first selectable group.
                foreach (DBDictionaryEntry entry in groupDict)
                {
                    ObjectId value = entry.Value;

                    Group group = trans.GetObject(value, OpenMode.ForRead) as Group;

                    if (group.Selectable == true)
                    {
                        ishave = true;
                        break;
                    }
                }
                // The message is chosen from the state before the change: 10928 goes with turning
                // selection off, 10946 with turning it on. With no groups at all, 10946 is shown
                // and nothing changes.
                if (ishave)
                {
                    mesg = StringResources.StringResources.GetString(10928).ToString();
                }
                else
                {
                    mesg = StringResources.StringResources.GetString(10946).ToString();
                }

                // The second pass reopens every group ForWrite and sets the single chosen value,
                // so mixed states become uniform.
                foreach (DBDictionaryEntry entry in groupDict)
                {
                    ObjectId value = entry.Value;
                    Group group = trans.GetObject(value, OpenMode.ForWrite) as Group;
                    if (ishave)
                    {
                        group.Selectable = false;
                    }
                    else
                    {
                        group.Selectable = true;
                    }
                    group.Dispose();

                }
                trans.Commit();
                groupDict.Dispose();
            }

            // Written after Commit, so the message follows a change that is already saved in the
            // database.
            PluginSettings.GetActiveEditor().WriteMessage(mesg);
        }
        /// <summary>
        /// Moves the entity into the group named groupTypeName. If no such group exists, the first
        /// group the entity belongs to is renamed instead, which carries all of that group's other
        /// members along. If it exists, the entity leaves every group it is in and is appended to
        /// the target. An entity with no persistent reactors is left untouched.
        /// </summary>
        public static void MoveEntityToGroup(ObjectId entityId, string groupTypeName, Transaction transaction)//针对单实体修改地图组名称最新
        {
            Entity entity = transaction.GetObject(entityId, OpenMode.ForWrite) as Entity;
            ObjectIdCollection reactorIds = entity.GetPersistentReactorIds();
            if ((reactorIds != null) && (reactorIds.Count > 0))
            {
                // The dictionary is opened ForRead only for name lookups; the groups themselves
                // are opened ForWrite.
                DBDictionary groupDict = transaction.GetObject(PluginSettings.GetWorkingDatabase().GroupDictionaryId, OpenMode.ForRead) as DBDictionary;

                if (!HasGroup(groupTypeName, groupDict))  //不存在需要修改的图组名称
                {
                    foreach (ObjectId reactorId in reactorIds)
                    {
                        DBObject dref = transaction.GetObject(reactorId, OpenMode.ForWrite);
                        if (dref is Group)
                        {
                            (dref as Group).Name = groupTypeName;
                            // Returns after the first rename, so any other group holding the
                            // entity keeps its name.
                            return;
                        }
                    }
                }
                else//存在需要修改的图组名称
                {
                    // If the target group is one the entity already belongs to, the entity is
                    // removed from it here and appended again below.
                    foreach (ObjectId reactorId in reactorIds)
                    {
                        DBObject dref = transaction.GetObject(reactorId, OpenMode.ForWrite);
                        if (dref is Group)
                        {
                            Group g = dref as Group;
                            if (g.Has(entity))
                            {
                                g.Remove(entity.Id);
                            }
                        }
                    }
                    (transaction.GetObject(groupDict.GetAt(groupTypeName), OpenMode.ForWrite) as Group).Append(entity.Id);
                }
            }
        }
        /// <summary>
        /// Same logic as MoveEntityToGroup for an entity the caller has already opened in its
        /// transaction.
        /// </summary>
        public static void MoveEntityToGroupObject(Entity entity, string instancename, Transaction transaction)//针对单实体修改组名称
        {
            ObjectIdCollection reactorIds = entity.GetPersistentReactorIds();
            if ((reactorIds != null) && (reactorIds.Count > 0))
            {
                DBDictionary groupDict = transaction.GetObject(PluginSettings.GetWorkingDatabase().GroupDictionaryId, OpenMode.ForRead) as DBDictionary;

                if (!HasGroup(instancename, groupDict))  //不存在需要修改的图组名称
                {
                    foreach (ObjectId reactorId in reactorIds)
                    {
                        DBObject dref = transaction.GetObject(reactorId, OpenMode.ForWrite);
                        if (dref is Group)
                        {
                            (dref as Group).Name = instancename;
                            return;
                        }
                    }
                }
                else//存在需要修改的图组名称
                {
                    foreach (ObjectId reactorId in reactorIds)
                    {
                        DBObject dref = transaction.GetObject(reactorId, OpenMode.ForWrite);
                        if (dref is Group)
                        {
                            Group g = dref as Group;
                            if (g.Has(entity))
                            {
                                g.Remove(entity.Id);
                            }
                        }
                    }
                    (transaction.GetObject(groupDict.GetAt(instancename), OpenMode.ForWrite) as Group).Append(entity.Id);
                }
            }
        }
        /// <summary>
        /// Compares every key with == (ordinal, case-sensitive) and keeps scanning after a match;
        /// the result is true if any key equals groupName.
        /// </summary>
        private static bool HasGroup(string groupName, DBDictionary groupDict)
        {
            bool flag = false;
            foreach (DBDictionaryEntry entry in groupDict)
            {
                if (entry.Key == groupName)
                {
                    flag = true;
                }
            }
            return flag;
        }

        /// <summary>
        /// 返回选择实体的图组名称，若不存在则返回空字符串
        /// </summary>
        /// <param name="entityId"></param>
        /// <returns></returns>
        public static string GetGroupName(ObjectId entityId)
        {
            // Returns the name of the first persistent reactor that is a Group, or string.Empty if
            // there is none; the transaction only reads and is never committed.
            Group group = null;
            using (Transaction aTrans = PluginSettings.GetWorkingDatabase().TransactionManager.StartTransaction())
            {
                Entity aent = aTrans.GetObject(entityId, OpenMode.ForRead) as Entity;
                ObjectIdCollection persref = aent.GetPersistentReactorIds();
                if ((persref != null) && (persref.Count > 0))
                {
                    foreach (var pid in persref)
                    {
                        Group aGroup = aTrans.GetObject(pid, OpenMode.ForRead) as Group;
                        if (aGroup != null)
                        {
                            group = aGroup;
                            break;
                        }
                    }
                }
                if (group != null)
                {
                    // The name is read before the using block disposes the transaction.
                    return group.Name;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Same lookup as GetGroupName, using the caller's transaction and an entity it has already
        /// opened.
        /// </summary>
        internal static string GetEntityGroupName(Entity entity, Transaction transaction)
        {
            Group group = null;
            ObjectIdCollection persref = entity.GetPersistentReactorIds();
            if ((persref != null) && (persref.Count > 0))
            {
                foreach (var pid in persref)
                {
                    Group aGroup = transaction.GetObject(pid, OpenMode.ForRead) as Group;
                    if (aGroup != null)
                    {
                        group = aGroup;
                        break;
                    }
                }
            }
            if (group != null)
            {
                return group.Name;
            }
            return string.Empty;
        }

        /// <summary>
        /// A transaction on aDb is started only when the entity has persistent reactors; otherwise
        /// null is returned without touching the database.
        /// </summary>
        internal static ObjectId[] GetEntityGroupMemberIds(Entity entity, Database aDb)
        {
            Group group = null;
            ObjectId[] resultids = null;
            ObjectIdCollection persref = entity.GetPersistentReactorIds();
            if ((persref != null) && (persref.Count > 0))
            {
                using (Transaction transaction = aDb.TransactionManager.StartTransaction())
                {
                    foreach (var pid in persref)
                    {
                        Group aGroup = transaction.GetObject(pid, OpenMode.ForRead) as Group;
                        if (aGroup != null)
                        {
                            group = aGroup;
                            break;
                        }
                    }
                    if (group != null)
                    {
                        // The result stays null when none of the reactors is a Group.
                        resultids = group.GetAllEntityIds();
                    }
                }
            }
            return resultids;
        }

        /// <summary>
        /// 清理空的地图组
        /// </summary>
        internal static void EraseEmptyGroups()
        {
            // Erases every group whose member list is null or empty, then commits; groups that
            // still have members are left alone.
            using (Transaction trans = PluginSettings.GetWorkingDatabase().TransactionManager.StartTransaction())
            {
                DBDictionary groupDict = trans.GetObject(PluginSettings.GetWorkingDatabase().GroupDictionaryId, OpenMode.ForWrite) as DBDictionary;
                foreach (DBDictionaryEntry entry in groupDict)
                {
                    ObjectId value = entry.Value;

                    // Each dictionary entry is cast to Group and opened ForWrite so that it can be
                    // erased.
                    Group group = trans.GetObject(value, OpenMode.ForWrite) as Group;
                    if (group.GetAllEntityIds() == null || group.GetAllEntityIds().Length == 0)
                    {
                        group.Erase();
                    }
                }
                trans.Commit();
            }
        }
        /// <summary>
        /// Returns true when the entity has any persistent reactor at all, whether or not it is a
        /// Group; GetGroupName and GetFirstGroupId are the lookups that check the type.
        /// </summary>
        internal static bool IsInGroup(Entity entity, Transaction transaction)
        {
            //判断是否属于组
            ObjectIdCollection persref = entity.GetPersistentReactorIds();
            if ((persref != null) && (persref.Count > 0))
            {
                return true;
            }
            return false;
        }

        #endregion
    }
}
