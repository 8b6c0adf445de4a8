/*
 * Keeps, per activity, the child activities it may navigate to and its listed OUs (id, name,
 * description); IsNavigationAuthorized queries a parent-child pair.
 */
using System;

namespace Norvano.VW.RT.Web.Core
{
    public interface IAuthorizedActivitiesAndOULists
    {
        void ClearAuthorizedActivityList(String sActivityName);
        void ClearAuthorizedOUList(String sActivityName);
        void AddAuthorizedActivity(String sParentActivity, String sChildActivity);
        void AddAuthorizedOU(String sActivity, String sOUID, String sOUName, String sOUDesc);
        bool IsNavigationAuthorized(String sParentActivity, String sChildActivity);
    }
}
