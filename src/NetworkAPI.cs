 /*
  * Declares P/Invoke entry points into the Windows Netapi32, advapi32 and kernel32 libraries, for
  * user accounts, local and global group membership and SIDs, along with the sequential Unicode
  * structs those calls take. Calls that return data fill an IntPtr buffer that the caller must
  * release: NetApiBufferFree for Net* results, and LocalFree for the string from
  * ConvertSidToStringSid. ConvertByteToStringSid is the only method with a body; it builds the
  * textual S- form of a binary SID without calling Windows.
  */
 using System;
 using System.Runtime.InteropServices;
 using System.Text;

 namespace Domain_Watcher
 {
  public class NetworkAPI
  {
   /// <summary>
   /// Bit flags for the flags fields of the USER_INFO structs, combined with bitwise OR. UF_LOCKOUT
   /// and UF_ACCOUNT_LOCKOUT share the value 16, so they name the same bit.
   /// </summary>
   public enum ADAccountOptions : int
   {
    UF_TEMP_DUPLICATE_ACCOUNT=256,
    UF_NORMAL_ACCOUNT=512,
    UF_INTERDOMAIN_TRUST_ACCOUNT=2048,
    UF_WORKSTATION_TRUST_ACCOUNT=4096,
    UF_SERVER_TRUST_ACCOUNT=8192,
    UF_DONT_EXPIRE_PASSWD=65536,
    UF_SCRIPT=1,
    UF_ACCOUNTDISABLE=2,
    UF_HOMEDIR_REQUIRED=8,
    UF_LOCKOUT=16,
    UF_PASSWD_NOTREQD=32,
    UF_PASSWD_CANT_CHANGE=64,
    UF_ACCOUNT_LOCKOUT=16,
    UF_ENCRYPTED_TEXT_PASSWORD_ALLOWED=128
   }
   /// <summary>
   /// Only the first member is numbered, so the rest follow in steps of one, ending with
   /// SidTypeComputer at 9.
   /// </summary>
   public enum SID_NAME_USE : int
   {
    SidTypeUser =1,
    SidTypeGroup,
    SidTypeDomain,
    SidTypeAlias,
    SidTypeWellKnownGroup,
    SidTypeDeletedAccount,
    SidTypeInvalid,
    SidTypeUnknown,
    SidTypeComputer
   }

   /* Local (workstation) administration etc */
   [DllImport("Netapi32.dll",EntryPoint="NetLocalGroupSetInfo")]
   public extern static int NetLocalGroupSetInfo([MarshalAs(UnmanagedType.LPWStr)] string 
    servername,[MarshalAs(UnmanagedType.LPWStr)] string groupname,int level, ref 
    LOCALGROUP_INFO_0 buf, int error);
   /// <summary>
   /// No CharSet is set, but the LPWStr attributes still send the names as wide strings. The buffer
   /// the call allocates is released with NetApiBufferFree.
   /// </summary>
   [DllImport("Netapi32.dll",EntryPoint="NetLocalGroupGetInfo")]
   public extern static int NetLocalGroupGetInfo([MarshalAs(UnmanagedType.LPWStr)] string 
    servername,[MarshalAs(UnmanagedType.LPWStr)] string groupname,int level, out IntPtr bufptr);
   [DllImport("kernel32.dll",EntryPoint="LocalFree")]
   public extern static IntPtr LocalFree(IntPtr hMem);
   /// <summary>
   /// On a nonzero return, ptrSid points to a newly allocated Unicode string. Read it with
   /// Marshal.PtrToStringUni, then release it with LocalFree.
   /// </summary>
   [DllImport("advapi32.dll",EntryPoint="ConvertSidToStringSid",CharSet=CharSet.Unicode)]
   public extern static int ConvertSidToStringSid([MarshalAs(UnmanagedType.LPArray)] byte[] pSID, out IntPtr ptrSid);
   /// <summary>
   /// No CharSet is set, so strings are marshalled as ANSI and the ANSI variant of the function is
   /// bound. SidSize and DomainNameSize are in-out: on return they hold the sizes that are needed.
   /// SetLastError lets Marshal.GetLastWin32Error report why a call failed.
   /// </summary>
   [DllImport("Advapi32.dll",EntryPoint="LookupAccountName",SetLastError=true)]
   public extern static int LookupAccountName(string ServerName, string AccountName, IntPtr Sid, ref int SidSize, StringBuilder DomainName, ref int DomainNameSize, ref SID_NAME_USE SidUse);
   /// <summary>
   /// Level 3 takes members as domain\name strings. Only one struct is passed by ref, so
   /// totalentries must be 1.
   /// </summary>
   [DllImport("Netapi32.dll",EntryPoint="NetLocalGroupAddMembers",CharSet=CharSet.Unicode)]
   public extern static int NetLocalGroupAddMembers([MarshalAs(UnmanagedType.LPWStr)] string
    servername,[MarshalAs(UnmanagedType.LPWStr)] string groupname,int level, ref
    LOCALGROUP_MEMBERS_INFO_3 buf, int totalentries);
   [DllImport("Netapi32.dll",EntryPoint="NetLocalGroupDelMembers",CharSet=CharSet.Unicode)]
   public extern static int NetLocalGroupDelMembers([MarshalAs(UnmanagedType.LPWStr)] string 
    servername,[MarshalAs(UnmanagedType.LPWStr)] string groupname,int level, ref
    LOCALGROUP_MEMBERS_INFO_3 buf, int totalentries);
   /// <summary>
   /// Works on global groups of a server or domain, while the NetLocalGroup calls above work on
   /// local groups.
   /// </summary>
   [DllImport("Netapi32.dll",EntryPoint="NetGroupAddUser",CharSet=CharSet.Unicode)]
   public extern static int NetGroupAddUser([MarshalAs(UnmanagedType.LPWStr)] string 
    servername,[MarshalAs(UnmanagedType.LPWStr)] string groupname,[MarshalAs(UnmanagedType.LPWStr)] 
    string userName);
   [DllImport("Netapi32.dll",EntryPoint="NetGroupDelUser",CharSet=CharSet.Unicode)]
   public extern static int NetGroupDelUser([MarshalAs(UnmanagedType.LPWStr)] string 
    servername,[MarshalAs(UnmanagedType.LPWStr)] string groupname,[MarshalAs(UnmanagedType.LPWStr)] 
    string userName);
   [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
   public struct LOCALGROUP_MEMBERS_INFO_3
   {
    public string lgrmi3_domainandname;
   }
   /// <summary>
   /// Byte 0 is the revision and byte 1 the sub-authority count. Bytes 2 to 7 hold a big-endian
   /// authority, and four bytes per sub-authority follow from offset 8. For example, 01 02 00 00 00
   /// 00 00 05, then 15 00 00 00 and E8 03 00 00, gives S-1-5-21-1000. Any exception, such as an
   /// array shorter than the count implies, returns an empty string.
   /// </summary>
   public static string ConvertByteToStringSid(byte[] sidBytes)
   {
    StringBuilder strSid = new StringBuilder();
    strSid.Append("S-");
    short subAuthorityCount = 0;
    try
    {
     // first byte is the revision
     strSid.Append(sidBytes[0].ToString());
     // next byte is the SubAuthorityCount
     subAuthorityCount = sidBytes[1];

     // bytes 2 through 7 are the IdentifierAuthority
     if (sidBytes[2] != 0 || sidBytes[3] != 0)
     {
      // An authority that does not fit in the low four bytes is written as twelve hex digits.
      strSid.Append("-");
      strSid.Append(string.Format("0x{0:x2}{1:x2}{2:x2}{3:x2}{4:x2}{5:x2}", sidBytes[2], sidBytes[3], sidBytes[4], sidBytes[5], sidBytes[6], sidBytes[7]));
     }
     else
     {
      // Bytes 2 and 3 are zero here, so bytes 4 to 7 hold the whole authority, most significant
      // first. For example, 00 00 00 05 gives 5.
      Int64 iVal = sidBytes[7] + (sidBytes[6] << 8) + (sidBytes[5] << 16) + (sidBytes[4] << 24);
      strSid.Append("-");
      strSid.Append(iVal);
     }
     // iterate all the SubAuthority
     int iSubOffset = 0;
     for (int i=0;i<subAuthorityCount;++i) 
     {
      // Sub-authority i starts at 8 + 4i, so i = 0 reads from 8 and i = 1 reads from 12.
      // BitConverter reads in the machine's byte order, which is little-endian on x86 and x64.
      iSubOffset = 8 + (i*4);
      UInt32 iSubAuth = BitConverter.ToUInt32(sidBytes, iSubOffset);
      strSid.Append("-");
      strSid.Append(iSubAuth.ToString());
     }
    }
    catch (Exception) { return ""; }
    return strSid.ToString();
   }
   
   #region Network administration based functions

   [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
   public struct LOCALGROUP_INFO_1
   {
    [MarshalAs(UnmanagedType.LPWStr)] 
    public string lgrpi1_name;
    [MarshalAs(UnmanagedType.LPWStr)] 
    public string lgrpi1_comment;
   }
   [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
   public struct LOCALGROUP_MEMBERS_INFO_1
   {
    public int lgrmi1_sid;
    public int lgrmi1_sidusage;
    public string lgrmi1_name;
   }
   [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
   public struct LOCALGROUP_INFO_0
   {
    [MarshalAs(UnmanagedType.LPWStr)] 
    public string lgrpi0_name;
   }
   
   // API declarations...
   [DllImport("Netapi32.dll",EntryPoint="NetLocalGroupGetMembers")]
   public extern static int NetLocalGroupGetMembers(
    [MarshalAs(UnmanagedType.LPWStr)] string servername,
    [MarshalAs(UnmanagedType.LPWStr)] string localgroupname, 
    int level,
    out IntPtr bufptr, int prefmaxlen, out int entriesread, out int totalentries, out int 
    resumehandle);
   /// <summary>
   /// entriesread structs of the requested level lie next to each other in bufptr. Step through
   /// them by Marshal.SizeOf of that struct, then free the buffer.
   /// </summary>
   [DllImport("Netapi32.dll",EntryPoint="NetLocalGroupEnum",CharSet=CharSet.Unicode)]
   public extern static int NetLocalGroupEnum(
    [MarshalAs(UnmanagedType.LPWStr)] string servername,
    int level, out IntPtr bufptr, int prefmaxlen, out int entriesread, out int totalentries, out 
    int resumehandle);
   /// <summary>
   /// Level must be 1 to match USER_INFO_1. A return of 0 means success, and other values are error
   /// codes.
   /// </summary>
   [DllImport("Netapi32.dll",EntryPoint="NetUserAdd")]
   public extern static int NetUserAdd(
    [MarshalAs(UnmanagedType.LPWStr)] string servername,
    int level,
    ref USER_INFO_1 buf,
    int parm_err);
   [DllImport("Netapi32.dll",EntryPoint="NetUserDel")]
   public extern static int NetUserDel(
    [MarshalAs(UnmanagedType.LPWStr)] string servername,
    [MarshalAs(UnmanagedType.LPWStr)] string username);
   [DllImport("Netapi32.dll",EntryPoint="NetUserGetInfo")]
   public extern static int NetUserGetInfo(
    [MarshalAs(UnmanagedType.LPWStr)] string servername,
    [MarshalAs(UnmanagedType.LPWStr)] string username, 
    int level,
    out IntPtr bufptr);
   /// <summary>
   /// The four NetUserSetInfo overloads share one entry point and differ only in the struct passed.
   /// The level argument must match that struct: 0, 1, 23 or 1008.
   /// </summary>
   [DllImport("Netapi32.dll",EntryPoint="NetUserSetInfo")]
   public extern static int NetUserSetInfo(
    [MarshalAs(UnmanagedType.LPWStr)] string servername,
    [MarshalAs(UnmanagedType.LPWStr)] string username, 
    int level,
    ref USER_INFO_1 buf,
    int error);
   [DllImport("Netapi32.dll",EntryPoint="NetUserSetInfo")]
   public extern static int NetUserSetInfo(
    [MarshalAs(UnmanagedType.LPWStr)] string servername,
    [MarshalAs(UnmanagedType.LPWStr)] string username, 
    int level,
    ref USER_INFO_0 buf,
    int error);
   [DllImport("Netapi32.dll",EntryPoint="NetUserSetInfo")]
   public extern static int NetUserSetInfo(
    [MarshalAs(UnmanagedType.LPWStr)] string servername,
    [MarshalAs(UnmanagedType.LPWStr)] string username, 
    int level,
    ref USER_INFO_23 buf,
    int error);
   /// <summary>
   /// Level 1008 changes only the account flags and leaves the other fields as they are.
   /// </summary>
   [DllImport("Netapi32.dll",EntryPoint="NetUserSetInfo")]
   public extern static int NetUserSetInfo(
    [MarshalAs(UnmanagedType.LPWStr)] string servername,
    [MarshalAs(UnmanagedType.LPWStr)] string username, 
    int level,
    ref USER_INFO_1008 buf,
    int error);
   /// <summary>
   /// Verifies oldpassword before setting newpassword, so it needs the current password.
   /// </summary>
   [DllImport("Netapi32.dll",EntryPoint="NetUserChangePassword")]
   public extern static int NetUserChangePassword(
    [MarshalAs(UnmanagedType.LPWStr)] string domainname,
    [MarshalAs(UnmanagedType.LPWStr)] string username,
    [MarshalAs(UnmanagedType.LPWStr)] string oldpassword,
    [MarshalAs(UnmanagedType.LPWStr)] string newpassword);
   /// <summary>
   /// filter picks which kinds of accounts are listed. CharSet Unicode binds the wide variant.
   /// </summary>
   [DllImport("Netapi32.dll",EntryPoint="NetUserEnum",CharSet=CharSet.Unicode)]
   public extern static int NetUserEnum( string servername, int level, int filter, out IntPtr bufptr, int prefmaxlen, out int entriesread, out int totalentries, out int resume_handle);
   // Structures
   [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
   public struct USER_INFO_0
   {
    public string Username;
   }
 
   /// <summary>
   /// Sequential layout marshals the fields in declaration order, so the order and types must match
   /// the native level-1 struct. usri1_flags takes ADAccountOptions values.
   /// </summary>
   [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
   public struct USER_INFO_1
   {
    public string usri1_name;
    public string usri1_password;
    public int usri1_password_age;
    public int usri1_priv;
    public string usri1_home_dir;
    public string comment;
    public int usri1_flags;
    public string usri1_script_path;   
   }
   [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
   public struct USER_INFO_23
   {
    public string usri23_name;
    public string usri23_full_name;
    public string usri23_comment;
    public int usri23_flags;
    public int usri23_user_sid;
   }
   /// <summary>
   /// The only field is the flags word, matching the flags-only level 1008 of NetUserSetInfo.
   /// </summary>
   [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
   public struct USER_INFO_1008
   {
    public int usri1008_flags;
   }

   #endregion
   /// <summary>
   /// Releases a buffer returned by the Net* calls above. The pointer must not be used afterwards.
   /// </summary>
   [DllImport("Netapi32.dll",EntryPoint="NetApiBufferFree")]
   public extern static int NetApiBufferFree( IntPtr Buffer);
  }
 }
