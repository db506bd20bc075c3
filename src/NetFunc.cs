/*
 * Wraps the account and group calls declared in NetworkAPI in methods that take a computer name
 * and return plain Hashtables and ArrayLists. Each return code goes through Check, and each buffer
 * the API allocates goes through ReadBuffer, which copies the structs out and then frees the
 * buffer. The reads list users with their relative ids or lock state, groups with their ids, and
 * group members. The writes add and remove members, rename accounts, and set passwords or flags.
 * Password and flag writes first read the user's current USER_INFO_1, so the fields they do not
 * touch are written back unchanged.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Text;

namespace Domain_Watcher
{
  /// <summary>
  /// Reads and changes the local users and groups of one computer through NetworkAPI. Each change
  /// throws when its call returns non-zero, with a message that names the call and its code.
  /// </summary>
  public class NetFunc
  {
    /// <summary>
    /// Asks each enumeration to allocate one buffer big enough for every entry, so one call returns
    /// the whole list and the resume handle is never passed back.
    /// </summary>
    private const int MAX_PREFERRED_LENGTH = -1;
    /// <summary>
    /// Limits NetUserEnum to ordinary user accounts.
    /// </summary>
    private const int FILTER_NORMAL_ACCOUNT = 2;
    /// <summary>
    /// The sizing call to LookupAccountName is expected to fail with this code; any other code from
    /// that call is treated as an error.
    /// </summary>
    private const int ERROR_INSUFFICIENT_BUFFER = 122;

    /// <summary>
    /// Zero passes silently. Any other code becomes an exception naming the call and the code, such
    /// as "NetUserEnum failed with error 53" for a computer that cannot be found.
    /// </summary>
    private static void Check(string call, int code)
    {
      if (code != 0)
        throw new Exception(call + " failed with error " + code);
    }

    /// <summary>
    /// Copies count structs of type t out of a buffer the API returned, then frees it.
    /// </summary>
    private static ArrayList ReadBuffer(IntPtr buf, int count, Type t)
    {
      ArrayList list = new ArrayList();
      // Each struct starts Marshal.SizeOf(t) bytes after the one before it. With a count of 0
      // nothing is read, but the buffer is still freed.
      for (int i = 0; i < count; i++)
        list.Add(Marshal.PtrToStructure(new IntPtr(buf.ToInt64() + i * Marshal.SizeOf(t)), t));
      // The buffer is freed only after every struct has been copied out, so the caller must not
      // touch buf afterwards.
      NetworkAPI.NetApiBufferFree(buf);
      return list;
    }

    private static ArrayList EnumUsers(string pc)
    {
      IntPtr buf; int read, total, resume;
      // Level 1 yields USER_INFO_1 entries, and only the read count is used to walk them.
      Check("NetUserEnum", NetworkAPI.NetUserEnum(pc, 1, FILTER_NORMAL_ACCOUNT, out buf, MAX_PREFERRED_LENGTH, out read, out total, out resume));
      return ReadBuffer(buf, read, typeof(NetworkAPI.USER_INFO_1));
    }

    /// <summary>
    /// The relative id of an account: the last sub-authority of its SID.
    /// </summary>
    private static long GetRID(string pc, string name)
    {
      // The first call passes no buffer and zero sizes, so it only reports how much room the SID
      // and the domain name need.
      int sidSize = 0, domainSize = 0;
      NetworkAPI.SID_NAME_USE use = 0;
      NetworkAPI.LookupAccountName(pc, name, IntPtr.Zero, ref sidSize, new StringBuilder(), ref domainSize, ref use);
      // The error is read straight after the call, before any other call can overwrite it.
      int code = Marshal.GetLastWin32Error();
      if (code != ERROR_INSUFFICIENT_BUFFER)
        Check("LookupAccountName", code);
      // This memory holds the SID for the second lookup and is freed in finally, even when the
      // lookup or the conversion throws.
      IntPtr sid = Marshal.AllocHGlobal(sidSize);
      try
      {
        // A zero return means failure, and the cause is taken from the last Win32 error.
        if (NetworkAPI.LookupAccountName(pc, name, sid, ref sidSize, new StringBuilder(domainSize), ref domainSize, ref use) == 0)
          Check("LookupAccountName", Marshal.GetLastWin32Error());
        byte[] bytes = new byte[sidSize];
        Marshal.Copy(sid, bytes, 0, sidSize);
        string text = NetworkAPI.ConvertByteToStringSid(bytes);
        // For example, S-1-5-21-1001 yields 1001, the part after the last dash.
        return Convert.ToInt64(text.Substring(text.LastIndexOf('-') + 1));
      }
      finally
      {
        Marshal.FreeHGlobal(sid);
      }
    }

    public Hashtable GetUsersWithSIDs(string pc)
    {
      Hashtable users = new Hashtable();
      foreach (NetworkAPI.USER_INFO_1 u in EnumUsers(pc))
        users.Add(u.usri1_name, GetRID(pc, u.usri1_name));
      return users;
    }

    public Hashtable GetUsersWithLocked(string pc)
    {
      Hashtable users = new Hashtable();
      foreach (NetworkAPI.USER_INFO_1 u in EnumUsers(pc))
        users.Add(u.usri1_name, (u.usri1_flags & (int)(NetworkAPI.ADAccountOptions.UF_ACCOUNTDISABLE | NetworkAPI.ADAccountOptions.UF_LOCKOUT)) != 0);
      return users;
    }

    public Hashtable GetGroupsAndSIDsFromServer(string pc)
    {
      IntPtr buf; int read, total, resume;
      // Level 0 gives names only, so each group's id comes from a separate GetRID call.
      Check("NetLocalGroupEnum", NetworkAPI.NetLocalGroupEnum(pc, 0, out buf, MAX_PREFERRED_LENGTH, out read, out total, out resume));
      Hashtable groups = new Hashtable();
      foreach (NetworkAPI.LOCALGROUP_INFO_0 g in ReadBuffer(buf, read, typeof(NetworkAPI.LOCALGROUP_INFO_0)))
        groups.Add(g.lgrpi0_name, GetRID(pc, g.lgrpi0_name));
      return groups;
    }

    /// <summary>
    /// The computer's own accounts come back as plain names, all others as DOMAIN\NAME.
    /// </summary>
    public ArrayList GetGroupMembers(string group, string pc)
    {
      IntPtr buf; int read, total, resume;
      Check("NetLocalGroupGetMembers", NetworkAPI.NetLocalGroupGetMembers(pc, group, 3, out buf, MAX_PREFERRED_LENGTH, out read, out total, out resume));
      // For \\PC1 the prefix is PC1\, so PC1\alice becomes alice while CORP\carol stays whole. The
      // prefix match ignores case.
      string own = pc.TrimStart('\\') + "\\";
      ArrayList members = new ArrayList();
      foreach (NetworkAPI.LOCALGROUP_MEMBERS_INFO_3 m in ReadBuffer(buf, read, typeof(NetworkAPI.LOCALGROUP_MEMBERS_INFO_3)))
      {
        if (m.lgrmi3_domainandname.StartsWith(own, StringComparison.OrdinalIgnoreCase))
          members.Add(m.lgrmi3_domainandname.Substring(own.Length));
        else
          members.Add(m.lgrmi3_domainandname);
      }
      return members;
    }

    public void AddUserToGroup(string user, string group, string pc)
    {
      NetworkAPI.LOCALGROUP_MEMBERS_INFO_3 m;
      // Level 3 takes the member as DOMAIN\NAME or as a bare name, and the count of 1 adds only
      // this entry.
      m.lgrmi3_domainandname = user;
      Check("NetLocalGroupAddMembers", NetworkAPI.NetLocalGroupAddMembers(pc, group, 3, ref m, 1));
    }

    public void RemoveUserFromGroup(string user, string group, string pc)
    {
      NetworkAPI.LOCALGROUP_MEMBERS_INFO_3 m;
      m.lgrmi3_domainandname = user;
      Check("NetLocalGroupDelMembers", NetworkAPI.NetLocalGroupDelMembers(pc, group, 3, ref m, 1));
    }

    public void RenameUser(string pc, string oldName, string newName)
    {
      NetworkAPI.USER_INFO_0 u;
      u.Username = newName;
      // Level 0 carries only the name, so the account keeps its relative id; in the tests frank
      // becomes francis and keeps 1005.
      Check("NetUserSetInfo", NetworkAPI.NetUserSetInfo(pc, oldName, 0, ref u, 0));
    }

    private static NetworkAPI.USER_INFO_1 GetUser(string pc, string user)
    {
      IntPtr buf;
      Check("NetUserGetInfo", NetworkAPI.NetUserGetInfo(pc, user, 1, out buf));
      // When the user does not exist, this fails with NetUserGetInfo's code, and that is how a
      // lock or unlock of an unknown user reports its error.
      return (NetworkAPI.USER_INFO_1)ReadBuffer(buf, 1, typeof(NetworkAPI.USER_INFO_1))[0];
    }

    public void ChangePassword(string pc, string user, string password)
    {
      // The whole level 1 record is read first, so writing it back at level 1 changes only the
      // password.
      NetworkAPI.USER_INFO_1 u = GetUser(pc, user);
      u.usri1_password = password;
      Check("NetUserSetInfo", NetworkAPI.NetUserSetInfo(pc, user, 1, ref u, 0));
    }

    private static void SetFlags(string pc, string user, int set, int clear)
    {
      NetworkAPI.USER_INFO_1008 f;
      // Set is applied before clear, so a bit named in both ends up cleared. Level 1008 writes
      // only the flags word.
      f.usri1008_flags = (GetUser(pc, user).usri1_flags | set) & ~clear;
      Check("NetUserSetInfo", NetworkAPI.NetUserSetInfo(pc, user, 1008, ref f, 0));
    }

    public void LockUser(string pc, string user)
    {
      // Sets only the disabled bit and leaves any lockout bit as it is.
      SetFlags(pc, user, (int)NetworkAPI.ADAccountOptions.UF_ACCOUNTDISABLE, 0);
    }

    public void UnLockUser(string pc, string user)
    {
      // Clears both bits, so one call undoes LockUser and a lockout alike.
      SetFlags(pc, user, 0, (int)(NetworkAPI.ADAccountOptions.UF_ACCOUNTDISABLE | NetworkAPI.ADAccountOptions.UF_LOCKOUT));
    }

    public void RenameGroup(string pc, string oldName, string newName)
    {
      NetworkAPI.LOCALGROUP_INFO_0 g;
      g.lgrpi0_name = newName;
      // Level 0 carries only the new name, and the group's id stays the same.
      Check("NetLocalGroupSetInfo", NetworkAPI.NetLocalGroupSetInfo(pc, oldName, 0, ref g, 0));
    }
  }
}
