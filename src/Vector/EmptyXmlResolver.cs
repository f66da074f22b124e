using System;
using System.Xml;
using System.IO;
using System.Security;
using System.Net;

namespace SysaVo.WinForms.Internal.Vector
{
  /// <summary>
  /// Resolves every external entity to an empty stream, so referenced content never gets
  /// loaded.
  /// </summary>
  class EmptyXmlResolver : XmlResolver
  {
    System.IO.Stream m_nullstream;

    public EmptyXmlResolver()
    {
      m_nullstream = new MemoryStream();
    }

    public override ICredentials Credentials
    {
      set { }
    }

    public override object GetEntity(Uri absoluteUri, string role, Type ofObjectToReturn)
    {
      // The reader closes each entity's stream once read, so a closed one is replaced.
      if (!m_nullstream.CanRead)
        m_nullstream = new MemoryStream();
      return m_nullstream;
    }
  }
}
