using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace NetFwTypeLib
{
  /// <summary>
  /// The scope that applies to the exception.
  /// For example, the exception can apply to all computers on the network, only the local computer,
  /// or a custom defined list of computers.
  /// </summary>
  [ComVisible(false)]
  [Guid("58fbcf7c-e7a9-467c-80b3-fc65e8fcca08")]
  public enum NET_FW_SCOPE_
  {
    /// <summary>
    /// Allow traffic from or to all computers.
    /// </summary>
    NET_FW_SCOPE_ALL,
    /// <summary>
    /// Allow traffic from or to the local subnet.
    /// </summary>
    NET_FW_SCOPE_LOCAL_SUBNET,
    /// <summary>
    /// Traffic can be from or to a custom list of computers that are not necessarily in the same subnet.
    /// </summary>
    NET_FW_SCOPE_CUSTOM,
    /// <summary>
    /// The MAX members mark the end of each range and are not valid settings.
    /// </summary>
    NET_FW_SCOPE_MAX
  }

  /// <summary>
  /// The network layer protocol applying to this exemption.
  /// </summary>
  [ComVisible(false), Guid("58fbcf7c-e7a9-467c-80b3-fc65e8fcca08")]
  public enum NET_FW_IP_VERSION_
  {
    /// <summary>
    /// IPv4 version.
    /// </summary>
    NET_FW_IP_VERSION_V4,
    /// <summary>
    /// IPv6 version.
    /// </summary>
    NET_FW_IP_VERSION_V6,
    /// <summary>
    /// Both IPv4 and IPv6 versions.
    /// </summary>
    NET_FW_IP_VERSION_ANY,
    /// <summary>
    /// NET_FW_IP_VERSION_ANY, which is 2, is what CreateFirewallRule passes so the exception covers
    /// IPv4 and IPv6.
    /// </summary>
    NET_FW_IP_VERSION_MAX
  }

  /// <summary>
  /// IP level Protocol to be used for the exception.
  /// </summary>
  [ComVisible(false), Guid("58fbcf7c-e7a9-467c-80b3-fc65e8fcca08")]
  public enum NET_FW_IP_PROTOCOL_
  {
    /// <summary>
    /// Transmission Control Protocol (TCP)
    /// </summary>
    NET_FW_IP_PROTOCOL_TCP = 6,
    /// <summary>
    /// User Datagram Protocol (UDP)
    /// </summary>
    NET_FW_IP_PROTOCOL_UDP = 17,
    /// <summary>
    /// TCP and UDP carry their IP protocol numbers, 6 and 17; 256 lies outside the one-byte
    /// protocol range and so means any protocol.
    /// </summary>
    NET_FW_IP_PROTOCOL_ANY = 256
  }

  /// <summary>
  /// Collection of open Firewall ports.
  /// </summary>
  [DefaultMember("Item"), Guid("c0e9d7fa-e07e-430a-b19a-090ce82d92e2"), ComVisible(false)]
  [ComImport(), System.Security.SuppressUnmanagedCodeSecurity]
  public interface INetFwOpenPorts : IEnumerable
  {
    [DispId(1)]
    int Count { [DispId(1)] get; }
    /// <summary>
    /// Allow traffic to flow to and from the computer through this port.
    /// </summary>
    /// <param name="Port">Object of the port to open.</param>
    [DispId(2)]
    void Add([In, MarshalAs(UnmanagedType.Interface)] INetFwOpenPort Port);
  }

  /// <summary>
  /// An open port in the Firewall.
  /// </summary>
  [Guid("e0483ba0-47ff-4d9c-a6d6-7741d0b195f7"), TypeLibType(4160)]
  [ComImport()]
  public interface INetFwOpenPort
  {
    /// <summary>
    /// Name for the Firewall to use for this port, such as "Samba Print Spooler". This string can be localizable text data.
    /// </summary>
    [DispId(1)]
    string Name { [return: MarshalAs(UnmanagedType.BStr)] [DispId(1), TypeLibFunc(0x40)] get; [DispId(1), TypeLibFunc(0x40)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
    /// <summary>
    /// Network layer protocol applying to this exemption.
    /// </summary>
    [DispId(2)]
    NET_FW_IP_VERSION_ IpVersion { [DispId(2)] get; [DispId(2)] [param: In] set; }
    /// <summary>
    /// IP protocol to be used for the exception.
    /// </summary>
    [DispId(3)]
    NET_FW_IP_PROTOCOL_ Protocol { [DispId(3)] get; [DispId(3)] [param: In] set; }
    /// <summary>
    /// Port number to open.
    /// </summary>
    [DispId(4)]
    int Port { [DispId(4)] get; [DispId(4)] [param: In] set; }
    /// <summary>
    /// Scope to which the connection objects apply.
    /// </summary>
    [DispId(5)]
    NET_FW_SCOPE_ Scope { [DispId(5)] get; [DispId(5)] [param: In] set; }
  }

  /// <summary>
  /// Collection used for adding and removing applications.
  /// </summary>
  [System.Security.SuppressUnmanagedCodeSecurity, Guid("644efd52-ccf9-486c-97a2-39f352570b30"), ComVisible(false), ComImport, DefaultMember("Item")]
  public interface INetFwAuthorizedApplications : IEnumerable
  {
    [DispId(1)]
    int Count { [DispId(1)] get; }
    /// <summary>
    /// Authorize an Application.
    /// </summary>
    /// <param name="app">Object of the application to authorize.</param>
    [DispId(2)]
    void Add([MarshalAs(UnmanagedType.Interface), In] INetFwAuthorizedApplication app);
    /// <summary>
    /// DispId -4 is the COM enumerator slot; the custom marshaler turns the returned IEnumVARIANT
    /// into an IEnumerator for foreach and LINQ.
    /// </summary>
    [DispId(-4)]
    [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
    new IEnumerator GetEnumerator();
  }

  /// <summary>
  /// An executable application that is authorized to communicate through the Firewall.
  /// </summary>
  [Guid("b5e64ffa-c2c5-444e-a301-fb5e00018050"), ComImport, TypeLibType(4160), System.Security.SuppressUnmanagedCodeSecurity]
  public interface INetFwAuthorizedApplication
  {
    /// <summary>
    /// Name on the application, such as "Media Player". This string can be localizable text data.
    /// </summary>
    [DispId(1)]
    string Name { [return: MarshalAs(UnmanagedType.BStr)] [DispId(1), TypeLibFunc(0x40)] get; [DispId(1), TypeLibFunc(0x40)] [param: MarshalAs(UnmanagedType.BStr), In] set; }

    /// <summary>
    /// The fully qualified path to the application executable file.
    /// </summary>
    [DispId(2)]
    string ProcessImageFileName { [return: MarshalAs(UnmanagedType.BStr)] [DispId(2), TypeLibFunc(0x40)] get; [DispId(2), TypeLibFunc(0x40)] [param: MarshalAs(UnmanagedType.BStr), In] set; }

    /// <summary>
    /// The IP version the exception is applied to. It can be IPv4, IPv6, or both versions.
    /// </summary>
    [DispId(3)]
    NET_FW_IP_VERSION_ IpVersion { [DispId(3)] get; [DispId(3)] [param: In] set; }

    /// <summary>
    /// The scope that applies to the exception For example, the exception can apply to all computers on the network, only the local computer, or a customdefined list of computers.
    /// </summary>
    [DispId(4)]
    NET_FW_SCOPE_ Scope { [DispId(4)] get; [DispId(4)] [param: In] set; }

    /// <summary>
    /// The remote addresses the exception applies to; declared so that Enabled keeps its slot.
    /// </summary>
    [DispId(5)]
    string RemoteAddresses { [return: MarshalAs(UnmanagedType.BStr)] [DispId(5)] get; [DispId(5)] [param: MarshalAs(UnmanagedType.BStr), In] set; }

    /// <summary>
    /// Specifies whether the Internet Connection Firewall allows Internet users access to the specified application.
    /// </summary>
    [DispId(6)]
    bool Enabled { [DispId(6)] get; [DispId(6)] [param: In] set; }
  }

  /// <summary>
  /// Contains the rules and exceptions for the Firewall 
  /// </summary>
  [TypeLibType(4160)]
  [Guid("357c0fcc-7c42-47e8-8042-3343868901c6")]
  [ComImport()]
  public interface INetFwRules : IEnumerable
  {
    /// <summary>
    /// Declared in the type library's order up to the enumerator: a dual interface is called
    /// through its vtable, so each member must keep its slot.
    /// </summary>
    [DispId(1)]
    int Count { [DispId(1), TypeLibFunc(0x40)] get; }
    [DispId(2)]
    void Add([In, MarshalAs(UnmanagedType.Interface)] INetFwRule rule);
    [DispId(3)]
    void Remove([In, MarshalAs(UnmanagedType.BStr)] string Name);
    [DispId(4)]
    [return: MarshalAs(UnmanagedType.Interface)]
    INetFwRule Item([In, MarshalAs(UnmanagedType.BStr)] string Name);
    /// <summary>
    /// This enumerator is what lets CreateFirewallRule run OfType and Where over the rules.
    /// </summary>
    [DispId(-4)]
    [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
    new IEnumerator GetEnumerator();
  }

  /// <summary>
  /// Only ApplicationName is used, to match a rule against the executable path; Name and
  /// Description precede it so that it keeps its vtable slot.
  /// </summary>
  [TypeLibType(4160)]
  [ComImport()]
  [Guid("af230d27-baba-4e42-aced-f524f22cfce2")]
  public interface INetFwRule
  {
    [DispId(1)]
    string Name { [return: MarshalAs(UnmanagedType.BStr)] [DispId(1)] get; [DispId(1)] [param: MarshalAs(UnmanagedType.BStr), In] set; }
    [DispId(2)]
    string Description { [return: MarshalAs(UnmanagedType.BStr)] [DispId(2)] get; [DispId(2)] [param: MarshalAs(UnmanagedType.BStr), In] set; }
    /// <summary>
    /// DispId 3 must match the ApplicationName entry in the firewall type library.
    /// </summary>
    [DispId(3)]
    string ApplicationName { [return: MarshalAs(UnmanagedType.BStr)] [DispId(3)] get; [DispId(3)] [param: MarshalAs(UnmanagedType.BStr), In] set; }
  }


  /// <summary>
  /// InterfaceIsIDispatch makes every call go through IDispatch by DispId, so the member order here
  /// does not matter.
  /// </summary>
  [ComImport, TypeLibType(4176), InterfaceType(ComInterfaceType.InterfaceIsIDispatch), Guid("D46D2478-9AC9-4008-9DC7-5563CE5536CC")]
  public interface INetFwPolicy
  {
    [DispId(1)]
    INetFwProfile CurrentProfile { [return: MarshalAs(UnmanagedType.Interface)] [DispId(1), TypeLibFunc(0x40)] get; }
  }

  /// <summary>
  /// The HNetCfg.FwPolicy2 object that CreateFirewallRule creates is cast to this interface.
  /// </summary>
  [ComImport, Guid("98325047-C671-4174-8D81-DEFCD3F03186"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch), TypeLibType(4160)]
  public interface INetFwPolicy2
  {
    /// <summary>
    /// DispId 7 must match the Rules property in the firewall type library.
    /// </summary>
    INetFwRules Rules { [return: MarshalAs(UnmanagedType.Interface)] [DispId(7), TypeLibFunc(0x40)] get; }
  }

  /// <summary>
  /// The Internet Connection Firewall settings for networks that are connected to a domain
  /// </summary>
  [ComImport, Guid("174a0dda-e9f9-449d-993b-21ab667ca456"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch), TypeLibType(4160)]
  public interface INetFwProfile
  {

    /// <summary>
    /// Collection of open ports in the Firewall.
    /// </summary>
    INetFwOpenPorts GloballyOpenPorts { [return: MarshalAs(UnmanagedType.Interface)] [DispId(8), TypeLibFunc(0x40)] get; }

    /// <summary>
    /// Collection of executable applications being authorized.
    /// </summary>
    INetFwAuthorizedApplications AuthorizedApplications { [return: MarshalAs(UnmanagedType.Interface)] [DispId(10), TypeLibFunc(0x40)] get; }

    /// <summary>
    /// Determines whether the Firewall is turned on or off.
    /// </summary>
    bool FirewallEnabled
    {
      // The getter and setter share DispId 2 and differ only as property get and property put.
      [DispId(2), TypeLibFunc(0x40)]
      get;
      [DispId(2), TypeLibFunc(0x40)]
      [param: In]
      set;
    }
  }

  /// <summary>
  /// LocalPolicy leads to the profile that holds authorized applications and open ports.
  /// </summary>
  [InterfaceType(ComInterfaceType.InterfaceIsIDispatch), ComImport, TypeLibType(4160), Guid("F7898AF5-CAC4-4632-A2EC-DA06E5111AF2")]
  public interface INetFwMgr
  {
    INetFwPolicy LocalPolicy { [return: MarshalAs(UnmanagedType.Interface)] [DispId(1), TypeLibFunc(0x40)] get; }
  }
}

namespace ZenleNix.Service
{
  /// <summary>
  /// These delegates live in ZenleNix.Service although this file otherwise declares the
  /// NetFwTypeLib interop types.
  /// </summary>
  public delegate void DestroyDelegate(ZenleNix.Service.Client client);
  public delegate void OnAddClient(object sender, ZenleNix.Client.StringEventArgs e);
}
