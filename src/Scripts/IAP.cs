/*
 * Reads a PKCS#7 receipt encoded in BER and turns it into plain objects. BerNode does the
 * low-level work: Parse reads one tag-length header at a cursor and records where the content
 * lies, and the Read methods interpret that content; every node refers to the same input array.
 * ParseReceipt chains the layers: an outer content info, the signed data inside it, and an inner
 * content info whose OCTET STRING holds a SET of attributes. AppReceipt and InAppPurchaseReceipt
 * map those attributes to fields by numeric type. LoadReceiptFile adds file, genuineness and
 * bundle-identifier checks and turns parse failures into null.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using UnityEngine;

public static class IAP
{
  /// <summary>
  /// Universal tag numbers as they appear in the low five bits of a header byte. Explicit values
  /// resume the count after gaps, so SEQUENCE is 16 and IA5_STRING is 22. Format casts any
  /// universal tag to this enum, so tags without a member print as their number.
  /// </summary>
  public enum BerUniTag : uint
  {
    EOC = 0,
    BOOLEAN,
    INTEGER,
    BIT_STRING,
    OCTET_STRING,
    NULL,
    OID,
    OBJ_DESC,
    EXTERNAL,
    REAL,
    ENUMERATED,
    UTF8_STRING = 12,
    RELATIVE_OID,
    SEQUENCE = 16,
    SET,
    NUMERIC_STRING,
    PRINTABLE_STRING,
    IA5_STRING = 22,
    UTCTime,
  }

  /// <summary>
  /// One parsed BER element: the offset and length of its content in the shared data array, plus
  /// the decoded class, constructed flag and tag. Parse must run before any Read method, since they
  /// all index data from offset.
  /// </summary>
  public class BerNode
  {
    public byte[] data;
    public uint offset, length;
    public uint typeClass;
    public uint typeConstruct;
    public uint typeTag;

    public BerNode() {}

    /// <summary>
    /// Returns header size plus content size, so callers advance by the return value to reach the
    /// next sibling; maxlength bounds how far the element may reach from cursor. For example, bytes
    /// 30 82 01 43 give class 0, constructed, tag 16 and length 323, with offset at cursor+4 and a
    /// return of 327.
    /// </summary>
    public uint Parse(byte[] _data, uint cursor, uint maxlength)
    {
      data = _data;

      uint start = cursor;

      // parse type
      uint b = data[cursor++];

      // The top two bits are the class (0 universal, 2 context-specific), bit 5 marks a
      // constructed value, and the low five bits are the tag.
      typeClass = b >> 6;
      typeConstruct = (b >> 5) & 1;
      typeTag = b & 31;

      // parse an extended tag number
      if(typeTag == 0x1F)
      {
        typeTag = 0;

        // Extended tag: the following bytes carry seven bits each, most significant first, and a
        // set high bit means another byte follows; 1F 81 00 gives tag 128.
        do { typeTag = ((typeTag << 7) | (uint)(data[cursor] & 0x7F)); } while ((data[cursor++] & 0x80) != 0);
      };

      // parse the length
      length = 0;
      // A lone 0x80 would mean an indefinite length closed by end-of-content octets, which this
      // reader does not support.
      if(data[cursor] == 0x80)
      {
        throw new Exception("can't handle indefinite length");
      }
      //short form length encoding
      else if (data[cursor] < 0x80)
      {
        length = data[cursor++];
      }
      //long form length encoding
      else
      {
        // Long form: the low seven bits of the first length byte count the big-endian length bytes
        // that follow.
        int len = data[cursor++] & 0x7F;
        while(len-- > 0)
        {
          length = (length << 8) | data[cursor++];
        }
      }

      // validate
      if(cursor + length > start + maxlength)
      {
        // Thrown when the content would run past start + maxlength, the region the caller allowed.
        throw new Exception("bad object length");
      }

      // offset marks the first content byte, where ReadConstruct and the Read methods start.
      offset = cursor;

      return length + (cursor - start);
    }

    /// <summary>
    /// Parses the single element nested inside another node's content, as for values wrapped in an
    /// OCTET STRING. For a BIT STRING, the first content byte (the unused-bits count) is stepped
    /// over. The nested element must fill the content exactly or this throws, so trailing bytes are
    /// rejected.
    /// </summary>
    public void Parse(BerNode node)
    {
      uint offset, length;

      if(node.IsUniType(BerUniTag.BIT_STRING))
      {
        offset = node.offset + 1;
        length = node.length - 1;
      }
      else
      {
        offset = node.offset;
        length = node.length;
      }

      uint read = Parse(node.data, (uint)offset, (uint)length);

      if (read != length)
      {
        throw new Exception();
      }
    }

    /// <summary>
    /// Matches all three header fields exactly; PKCS7ContentInfo uses (2, 1, 0) for the
    /// constructed, context-specific [0] wrapper.
    /// </summary>
    public bool IsType(uint berClass, uint berConstruct, uint berTag)
    {
      return typeClass == berClass && typeConstruct == berConstruct && typeTag == berTag;
    }

    /// <summary>
    /// Checks universal class and tag but ignores the constructed bit, so callers that need it also
    /// call IsConstruct.
    /// </summary>
    public bool IsUniType(BerUniTag type)
    {
      return typeClass == 0 && typeTag == (uint)type;
    }

    public bool IsConstruct()
    {
      return (typeConstruct != 0);
    }

    /// <summary>
    /// UTF8String, PrintableString and UTCTime are decoded as UTF-8, and IA5String as ASCII. Any
    /// other type returns null, which lets Format fall through to its integer and OID cases.
    /// </summary>
    public string ReadString()
    {
      if(typeClass == 0)
      {
        if(typeTag == (uint)BerUniTag.UTF8_STRING || typeTag == (uint)BerUniTag.PRINTABLE_STRING || typeTag == (uint)BerUniTag.UTCTime)
        {
          return Encoding.UTF8.GetString((byte[])data, (int)(offset), (int)(length));
        }
      }

      if(IsUniType(BerUniTag.IA5_STRING))
      {
        return Encoding.ASCII.GetString((byte[])data, (int)(offset), (int)(length));
      }

      return null;
    }

    /// <summary>
    /// Reads the content bytes as a big-endian unsigned number: 01 00 gives 256, FF gives 255 with
    /// no sign extension, and empty content gives 0. Beyond eight bytes, the leading bytes shift
    /// out of the long.
    /// </summary>
    public long ReadInt()
    {
      long n = 0;
      for(int i = 0; i < length; i++)
      {
        n = (n << 8) | data[offset + i];
      }
      return n;
    }

    /// <summary>
    /// Copies the content bytes into a new array.
    /// </summary>
    public byte[] ReadRaw()
    {
      byte[] result = new byte[length];
      System.Array.Copy(data, (long)offset, result, 0, (long)length);
      return result;
    }

    /// <summary>
    /// Splits the content into consecutive child elements, each bounded by the bytes left before
    /// end, so no child can claim more than the parent holds. Empty content gives an empty array.
    /// </summary>
    public BerNode[] ReadConstruct()
    {
      List<BerNode> children = new List<BerNode>();
      uint i = offset;
      uint end = offset + length;
      while(i < end)
      {
        BerNode child = new BerNode();
        i += child.Parse(data, i, end - i);
        children.Add(child);
      }
      return children.ToArray();
    }

    /// <summary>
    /// Builds the dotted text of an OBJECT IDENTIFIER. The first byte packs two arcs as 40 * X + Y,
    /// and later arcs are base-128 groups in which a set high bit means more bytes follow. For
    /// example, 2A 86 48 reads 42 as 1.2, then (6 &lt;&lt; 7) | 0x48 = 840, giving 1.2.840.
    /// </summary>
    public string ReadOID()
    {
      string result;

      int first = data[offset] % 40;
      int second = (data[offset] - first) / 40;
      result = string.Format("{0}.{1}", second, first);

      uint num = 0;
      for(int i = 1; i < length; i++)
      {
        num = (num << 7) | (uint)(data[offset + i] & 0x7F);
        if(data[offset + i] < 0x80)
        {
          result += "." + num;
          num = 0;
        }
      }
      return result;
    }

    /// <summary>
    /// Produces a recursive text dump with one line per node, indented one tab per depth, showing
    /// the decoded value for strings, integers and OIDs. Each child of a constructed node follows
    /// at indent + 1.
    /// </summary>
    public string Format(int indent)
    {
      string s = string.Empty;

      // indent
      for(int i = 0; i < indent; i++)
      {
        s += "\t";
      }

      if (typeClass == 0)
      {
        s += string.Format("[{0}] ({1} bytes)", ((BerUniTag)typeTag).ToString(), length);

        // value
        string str = ReadString();
        if (str != null)
        {
          s += " \"" + str + "\"";
        }
        else if (typeTag == (uint)BerUniTag.INTEGER)
        {
          // Integers of up to eight bytes fit ReadInt's long; longer ones are listed byte by byte
          // in hex.
          if (length <= 8)
          {
            s += " " + ReadInt().ToString();
          }
          else
          {
            for (int i = 0; i < length; i++)
            {
              s += " " + "0x" + ((byte)data[offset + i]).ToString("X2") + ",";
            }
          }
        }
        else if(typeTag == (uint)BerUniTag.OID)
        {
          s += " " + ReadOID();
        }
        s += "\n";
      }
      else
      {
        // Non-universal tags have no enum name, so class, constructed flag and tag are printed as
        // numbers.
        s += string.Format("[{0}:{1}:{2}] ({3} bytes)\n", typeClass, typeConstruct, typeTag, length);
      }

      // child nodes
      if(typeConstruct != 0)
      {
        BerNode[] nodes = ReadConstruct();
        foreach(BerNode node in nodes)
        {
          s += node.Format(indent + 1);
        }
      }

      return s;
    }
  }

  /// <summary>
  /// ContentInfo is a SEQUENCE of a content-type OID and an explicit [0] wrapper holding exactly
  /// one element, which becomes content. Any other shape throws.
  /// </summary>
  class PKCS7ContentInfo
  {
    public byte[] oid;
    public BerNode content;

    public PKCS7ContentInfo() {}

    public void Parse(BerNode node)
    {
      //SEQUENCE
      if(!node.IsConstruct() || !node.IsUniType(BerUniTag.SEQUENCE))
      {
        throw new Exception();
      }

      //[OID] [0]
      BerNode[] children = node.ReadConstruct();
      if(!children[0].IsUniType(BerUniTag.OID) || !children[1].IsType(2, 1, 0))
      {
        throw new Exception();
      }

      // The OID is kept as raw content bytes, not as dotted text.
      oid = children[0].ReadRaw();
      BerNode[] contents = children[1].ReadConstruct();
      if(contents.Length != 1)
      {
        throw new Exception();
      }

      content = contents[0];
    }
  }

  class PKCS7SignedData
  {
    public PKCS7ContentInfo contentInfo;

    public PKCS7SignedData() {}

    /// <summary>
    /// Only the third child of the SEQUENCE is parsed, as the encapsulated ContentInfo. Fewer than
    /// three children throws on the array index.
    /// </summary>
    public void Parse(BerNode node)
    {
      if(!node.IsConstruct() || !node.IsUniType(BerUniTag.SEQUENCE))
      {
        throw new Exception();
      }
      BerNode[] children = node.ReadConstruct();

      // skip unused header
      contentInfo = new PKCS7ContentInfo();
      contentInfo.Parse(children[2]);
    }
  }

  /// <summary>
  /// One receipt attribute: a SEQUENCE of INTEGER type, INTEGER version and OCTET STRING value. The
  /// value node is kept unparsed; ReadInt and ReadString decode the single element inside it and
  /// throw if that element has the wrong type or does not fill the octet string.
  /// </summary>
  class AppReceiptAttribute
  {
    public long type;
    public long version;
    public BerNode value;

    public AppReceiptAttribute() {}

    public void Parse(BerNode node)
    {
      if(!node.IsConstruct() || !node.IsUniType(BerUniTag.SEQUENCE))
      {
        throw new Exception();
      }
      BerNode[] children = node.ReadConstruct();
      if(!children[0].IsUniType(BerUniTag.INTEGER) || !children[1].IsUniType(BerUniTag.INTEGER) || !children[2].IsUniType(BerUniTag.OCTET_STRING))
      {
        throw new Exception();
      }

      type = children[0].ReadInt();
      version = children[1].ReadInt();
      value = children[2];
    }

    public long ReadInt()
    {
      BerNode node = new BerNode();
      node.Parse(value);

      if(!node.IsUniType(BerUniTag.INTEGER))
      {
        throw new Exception();
      }

      return node.ReadInt();
    }

    public string ReadString()
    {
      BerNode node = new BerNode();
      node.Parse(value);
      if(!node.IsUniType(BerUniTag.UTF8_STRING) && !node.IsUniType(BerUniTag.IA5_STRING))
      {
        throw new Exception();
      }

      return node.ReadString();
    }
  }

  public class InAppPurchaseReceipt
  {
    public long quantity;
    public string product_id;
    public string transaction_id;
    public string purchase_date;
    public string original_transaction_id;
    public string original_purchase_date;
    public string vendorIdentifier;

    public InAppPurchaseReceipt() {}

    /// <summary>
    /// payload is an OCTET STRING whose content is one SET of attributes, each dispatched on its
    /// type code. Unknown codes are skipped, and a repeated code keeps the last value.
    /// </summary>
    public void Parse(BerNode payload)
    {
      BerNode node = new BerNode();
      node.Parse(payload);

      if(!node.IsUniType(BerUniTag.SET))
      {
        throw new Exception();
      }

      BerNode[] children = node.ReadConstruct();
      foreach(BerNode child in children)
      {
        AppReceiptAttribute attrib = new AppReceiptAttribute();
        attrib.Parse(child);

        if(attrib.type == 1701)
        {
          quantity = attrib.ReadInt();
        }
        else if(attrib.type == 1702)
        {
          product_id = attrib.ReadString();
        }
        else if(attrib.type == 1703)
        {
          transaction_id = attrib.ReadString();
        }
        else if(attrib.type == 1704)
        {
          purchase_date = attrib.ReadString();
        }
        else if(attrib.type == 1705)
        {
          original_transaction_id = attrib.ReadString();
        }
        else if(attrib.type == 1706)
        {
          original_purchase_date = attrib.ReadString();
        }
      }
    }

    /// <summary>
    /// Every key except vendorIdentifier is always added, with null for fields the receipt lacked.
    /// vendorIdentifier, which Parse never sets, is added only when non-null.
    /// </summary>
    Dictionary<string, object> ToJsonObject()
    {
      Dictionary<string, object> json = new Dictionary<string, object>();

      json.Add("quantity", quantity);
      json.Add("product_id", product_id);
      json.Add("transaction_id", transaction_id);
      json.Add("purchase_date", purchase_date);
      json.Add("original_transaction_id", original_transaction_id);
      json.Add("original_purchase_date", original_purchase_date);

      if(vendorIdentifier != null)
      {
        json.Add("vendorIdentifier", vendorIdentifier);
      }

      return json;
    }

    public string ToJson()
    {
      return MiniJSON.Json.Serialize(ToJsonObject());
    }
  }

  /// <summary>
  /// The top-level receipt; ParseReceipt sets raw to the whole input array, not just the payload.
  /// </summary>
  public class AppReceipt
  {
    public string bundle_id;
    public string application_version;
    public string original_application_version;
    public byte[] opaque;
    public byte[] hash;
    public InAppPurchaseReceipt[] in_app;

    public byte[] raw;

    public AppReceipt() {}

    /// <summary>
    /// Uses the same SET-of-attributes layout as InAppPurchaseReceipt. Each type 17 attribute holds
    /// a nested receipt and adds one entry to in_app, in encounter order. opaque and hash keep the
    /// octet string bytes as they are, while the string fields decode the element nested inside.
    /// </summary>
    public void Parse(BerNode payload)
    {
      BerNode node = new BerNode();
      node.Parse(payload);
      if(!node.IsUniType(BerUniTag.SET))
      {
        throw new Exception();
      }

      BerNode[] children = node.ReadConstruct();

      List<InAppPurchaseReceipt> iapRecepts = new List<InAppPurchaseReceipt>();

      foreach(BerNode child in children)
      {
        AppReceiptAttribute att = new AppReceiptAttribute();
        att.Parse(child);
        if(att.type == 17)
        {
          // in-app purchase receipt
          InAppPurchaseReceipt iapr = new InAppPurchaseReceipt();
          iapr.Parse(att.value);

          iapRecepts.Add(iapr);
        }
        else if(att.type == 2)
        {
          // bundleID
          bundle_id = att.ReadString();
        }
        else if(att.type == 3)
        {
          // application_version
          application_version = att.ReadString();
        }
        else if(att.type == 19)
        {
          // original_application_version
          original_application_version = att.ReadString();
        }
        else if(att.type == 4)
        {
          // opaque value
          opaque = att.value.ReadRaw();
        }
        else if(att.type == 5)
        {
          // hash SHA-1
          hash = att.value.ReadRaw();
        }
      }

      // in_app is an empty array, not null, when no type 17 attribute appears.
      in_app = iapRecepts.ToArray();
    }
  }

  /// <summary>
  /// Unwraps the layers in order: the outer ContentInfo, SignedData from its content, and the inner
  /// ContentInfo, whose content must be an OCTET STRING carrying the receipt SET. Each stage throws
  /// on a shape mismatch, and the exception propagates to the caller.
  /// </summary>
  static AppReceipt ParseReceipt(byte[] data, uint cursor, uint maxlength)
  {
    BerNode node = new BerNode();
    uint read = node.Parse(data, cursor, maxlength);

    // PKCS#7 container
    PKCS7ContentInfo cinfo = new PKCS7ContentInfo();
    cinfo.Parse(node);

    // PKCS#7 signed data
    PKCS7SignedData sdata = new PKCS7SignedData();
    sdata.Parse(cinfo.content);

    if(!sdata.contentInfo.content.IsUniType(BerUniTag.OCTET_STRING))
    {
      throw new Exception();
    }

    // OCTET_STRING encapsulate the payload
    // which contains a set of BER-TLV nodes
    AppReceipt result = new AppReceipt();
    result.Parse(sdata.contentInfo.content);
    result.raw = data;
    return result;
  }

  /// <summary>
  /// Returns null when path is null or missing, when Unity cannot confirm the build is genuine,
  /// when parsing throws, or when bundle_id differs from Application.identifier.
  /// </summary>
  public static AppReceipt LoadReceiptFile(string path)
  {
    if (path == null || !File.Exists(path))
    {
      return null;
    }
    if (!Application.genuineCheckAvailable || !Application.genuine)
    {
      return null;
    }

    byte[] existing = File.ReadAllBytes(path);
    AppReceipt recp = null;
    if (existing != null)
    {
      try
      {
        recp = ParseReceipt(existing, 0, (uint)existing.Length);
        // A receipt without a bundle id attribute leaves bundle_id null, so Equals throws and the
        // catch below also turns that case into null.
        if(!recp.bundle_id.Equals(Application.identifier))
        {
          // receipt of a different app
          recp = null;
        }
      }
      catch
      {
      }
    }
    return recp;
  }

  const string encodedReceipt = "MIITogYJKoZIhvcNAQcCoIITkzCCE48CAQExCzAJBgUrDgMCGgUAMIIDUwYJKoZIhvcNAQcBoIIDRASCA0AxggM8MAoCAQgCAQEEAhYAMAoCARQCAQEEAgwAMAsCAQECAQEEAwIBADALAgELAgEBBAMCAQAwCwIBDgIBAQQDAgFNMAsCAQ8CAQEEAwIBADALAgEQAgEBBAMCAQAwCwIBGQIBAQQDAgEDMAwCAQoCAQEEBBYCNCswDQIBAwIBAQQFDAMxLjAwDQIBDQIBAQQFAgMBOOYwDQIBEwIBAQQFDAMxLjAwDgIBCQIBAQQGAgRQMjMxMBgCAQQCAQIEECMEIFfkglohlkd9n0AxaFEwGwIBAAIBAQQTDBFQcm9kdWN0aW9uU2FuZGJveDAcAgEFAgEBBBTP9CIhv+BrAXHUNlEdbc0eElfaNDAeAgEMAgEBBBYWFDIwMTUtMDQtMjBUMDc6MDE6NTFaMB4CARICAQEEFhYUMjAxMy0wOC0wMVQwNzowMDowMFowKQIBAgIBAQQhDB9jb20uc3B1bmdlZ2FtZXMuY2FydG9vbnN1cnZpdm9yMDYCAQcCAQEELous0rBFV6DaMpK9hGYv0piVDqpU74cln3Aia7mfXmHIgXRiOrc2wYHupESpUOswQAIBBgIBAQQ4oUw/XrrUK3J4ydGKA24lpyb01Lt+nNYM0zC0ZAGuBqS4BRFt8NjSdJgcBIHL7cTgxrlY3BWhObUwggFNAgERAgEBBIIBQzGCAT8wCwICBqwCAQEEAhYAMAsCAgatAgEBBAIMADALAgIGsAIBAQQCFgAwCwICBrICAQEEAgwAMAsCAgazAgEBBAIMADALAgIGtAIBAQQCDAAwCwICBrUCAQEEAgwAMAsCAga2AgEBBAIMADAMAgIGpQIBAQQDAgEBMAwCAgarAgEBBAMCAQAwDAICBq4CAQEEAwIBADAMAgIGrwIBAQQDAgEAMAwCAgaxAgEBBAMCAQAwEwICBqYCAQEECgwIU2Vhc29uXzIwGwICBqcCAQEEEgwQMTAwMDAwMDE1MjI5NDI4NTAbAgIGqQIBAQQSDBAxMDAwMDAwMTUyMjk0Mjg1MB8CAgaoAgEBBBYWFDIwMTUtMDQtMjBUMDc6MDE6NDhaMB8CAgaqAgEBBBYWFDIwMTUtMDQtMjBUMDc6MDE6NDRaoIIOVTCCBWswggRToAMCAQICCBhZQyFydJz8MA0GCSqGSIb3DQEBBQUAMIGWMQswCQYDVQQGEwJVUzETMBEGA1UECgwKQXBwbGUgSW5jLjEsMCoGA1UECwwjQXBwbGUgV29ybGR3aWRlIERldmVsb3BlciBSZWxhdGlvbnMxRDBCBgNVBAMMO0FwcGxlIFdvcmxkd2lkZSBEZXZlbG9wZXIgUmVsYXRpb25zIENlcnRpZmljYXRpb24gQXV0aG9yaXR5MB4XDTEwMTExMTIxNTgwMVoXDTE1MTExMTIxNTgwMVoweDEmMCQGA1UEAwwdTWFjIEFwcCBTdG9yZSBSZWNlaXB0IFNpZ25pbmcxLDAqBgNVBAsMI0FwcGxlIFdvcmxkd2lkZSBEZXZlbG9wZXIgUmVsYXRpb25zMRMwEQYDVQQKDApBcHBsZSBJbmMuMQswCQYDVQQGEwJVUzCCASIwDQYJKoZIhvcNAQEBBQADggEPADCCAQoCggEBALaTwrcPJF7t0jRI6IUF4zOUZlvoJze/e0NJ6/nJF5czczJJSshvaCkUuJSm9GVLO0fX0SxmS7iY2bz1ElHL5i+p9LOfHOgo/FLAgaLLVmKAWqKRrk5Aw30oLtfT7U3ZrYr78mdI7Ot5vQJtBFkY/4w3n4o38WL/u6IDUIcK1ZLghhFeI0b14SVjK6JqjLIQt5EjTZo/g0DyZAla942uVlzU9bRuAxsEXSwbrwCZF9el+0mRzuKhETFeGQHA2s5Qg17I60k7SRoq6uCfv9JGSZzYq6GDYWwPwfyzrZl1Kvwjm+8iCOt7WRQRn3M0Lea5OaY79+Y+7Mqm+6uvJt+PiIECAwEAAaOCAdgwggHUMAwGA1UdEwEB/wQCMAAwHwYDVR0jBBgwFoAUiCcXCam2GGCL7Ou69kdZxVJUo7cwTQYDVR0fBEYwRDBCoECgPoY8aHR0cDovL2RldmVsb3Blci5hcHBsZS5jb20vY2VydGlmaWNhdGlvbmF1dGhvcml0eS93d2RyY2EuY3JsMA4GA1UdDwEB/wQEAwIHgDAdBgNVHQ4EFgQUdXYkomtiDJc0ofpOXggMIr9z774wggERBgNVHSAEggEIMIIBBDCCAQAGCiqGSIb3Y2QFBgEwgfEwgcMGCCsGAQUFBwICMIG2DIGzUmVsaWFuY2Ugb24gdGhpcyBjZXJ0aWZpY2F0ZSBieSBhbnkgcGFydHkgYXNzdW1lcyBhY2NlcHRhbmNlIG9mIHRoZSB0aGVuIGFwcGxpY2FibGUgc3RhbmRhcmQgdGVybXMgYW5kIGNvbmRpdGlvbnMgb2YgdXNlLCBjZXJ0aWZpY2F0ZSBwb2xpY3kgYW5kIGNlcnRpZmljYXRpb24gcHJhY3RpY2Ugc3RhdGVtZW50cy4wKQYIKwYBBQUHAgEWHWh0dHA6Ly93d3cuYXBwbGUuY29tL2FwcGxlY2EvMBAGCiqGSIb3Y2QGCwEEAgUAMA0GCSqGSIb3DQEBBQUAA4IBAQCgO/GHvGm0t4N8GfSfxAJk3wLJjjFzyxw+3CYHi/2e8+2+Q9aNYS3k8NwWcwHWNKNpGXcUv7lYx1LJhgB/bGyAl6mZheh485oSp344OGTzBMtf8vZB+wclywIhcfNEP9Die2H3QuOrv3ds3SxQnICExaVvWFl6RjFBaLsTNUVCpIz6EdVLFvIyNd4fvNKZXcjmAjJZkOiNyznfIdrDdvt6NhoWGphMhRvmK0UtL1kaLcaa1maSo9I2UlCAIE0zyLKa1lNisWBS8PX3fRBQ5BK/vXG+tIDHbcRvWzk10ee33oEgJ444XIKHOnNgxNbxHKCpZkR+zgwomyN/rOzmoDvdMIIEIzCCAwugAwIBAgIBGTANBgkqhkiG9w0BAQUFADBiMQswCQYDVQQGEwJVUzETMBEGA1UEChMKQXBwbGUgSW5jLjEmMCQGA1UECxMdQXBwbGUgQ2VydGlmaWNhdGlvbiBBdXRob3JpdHkxFjAUBgNVBAMTDUFwcGxlIFJvb3QgQ0EwHhcNMDgwMjE0MTg1NjM1WhcNMTYwMjE0MTg1NjM1WjCBljELMAkGA1UEBhMCVVMxEzARBgNVBAoMCkFwcGxlIEluYy4xLDAqBgNVBAsMI0FwcGxlIFdvcmxkd2lkZSBEZXZlbG9wZXIgUmVsYXRpb25zMUQwQgYDVQQDDDtBcHBsZSBXb3JsZHdpZGUgRGV2ZWxvcGVyIFJlbGF0aW9ucyBDZXJ0aWZpY2F0aW9uIEF1dGhvcml0eTCCASIwDQYJKoZIhvcNAQEBBQADggEPADCCAQoCggEBAMo4VKbLVqrIJDlI6Yzu7F+4fyaRvDRTes58Y4Bhd2RepQcjtjn+UC0VVlhwLX7EbsFKhT4v8N6EGqFXya97GP9q+hUSSRUIGayq2yoy7ZZjaFIVPYyK7L9rGJXgA6wBfZcFZ84OhZU3au0Jtq5nzVFkn8Zc0bxXbmc1gHY2pIeBbjiP2CsVTnsl2Fq/ToPBjdKT1RpxtWCcnTNOVfkSWAyGuBYNweV3RY1QSLorLeSUheHoxJ3GaKWwo/xnfnC6AllLd0KRObn1zeFM78A7SIym5SFd/Wpqu6cWNWDS5q3zRinJ6MOL6XnAamFnFbLw/eVovGJfbs+Z3e8bY/6SZasCAwEAAaOBrjCBqzAOBgNVHQ8BAf8EBAMCAYYwDwYDVR0TAQH/BAUwAwEB/zAdBgNVHQ4EFgQUiCcXCam2GGCL7Ou69kdZxVJUo7cwHwYDVR0jBBgwFoAUK9BpR5R2Cf70a40uQKb3R01/CF4wNgYDVR0fBC8wLTAroCmgJ4YlaHR0cDovL3d3dy5hcHBsZS5jb20vYXBwbGVjYS9yb290LmNybDAQBgoqhkiG92NkBgIBBAIFADANBgkqhkiG9w0BAQUFAAOCAQEA2jIAlsVUlNM7gjdmfS5o1cPGuMsmjEiQzxMkakaOY9Tw0BMG3djEwTcV8jMTOSYtzi5VQOMLA6/6EsLnDSG41YDPrCgvzi2zTq+GGQTG6VDdTClHECP8bLsbmGtIieFbnd5G2zWFNe8+0OJYSzj07XVaH1xwHVY5EuXhDRHkiSUGvdW0FY5e0FmXkOlLgeLfGK9EdB4ZoDpHzJEdOusjWv6lLZf3e7vWh0ZChetSPSayY6i0scqP9Mzis8hH4L+aWYP62phTKoL1fGUuldkzXfXtZcwxN8VaBOhr4eeIA0p1npsoy0pAiGVDdd3LOiUjxZ5X+C7O0qmSXnMuLyV1FTCCBLswggOjoAMCAQICAQIwDQYJKoZIhvcNAQEFBQAwYjELMAkGA1UEBhMCVVMxEzARBgNVBAoTCkFwcGxlIEluYy4xJjAkBgNVBAsTHUFwcGxlIENlcnRpZmljYXRpb24gQXV0aG9yaXR5MRYwFAYDVQQDEw1BcHBsZSBSb290IENBMB4XDTA2MDQyNTIxNDAzNloXDTM1MDIwOTIxNDAzNlowYjELMAkGA1UEBhMCVVMxEzARBgNVBAoTCkFwcGxlIEluYy4xJjAkBgNVBAsTHUFwcGxlIENlcnRpZmljYXRpb24gQXV0aG9yaXR5MRYwFAYDVQQDEw1BcHBsZSBSb290IENBMIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEA5JGpCR+R2x5HUOsF7V55hC3rNqJXTFXsixmJ3vlLbPUHqyIwAugYPvhQCdN/QaiY+dHKZpwkaxHQo7vkGyrDH5WeegykR4tb1BY3M8vED03OFGnRyRly9V0O1X9fm/IlA7pVj01dDfFkNSMVSxVZHbOU9/acns9QusFYUGePCLQg98usLCBvcLY/ATCMt0PPD5098ytJKBrI/s61uQ7ZXhzWyz21Oq30Dw4AkguxIRYudNU8DdtiFqujcZJHU1XBry9Bs/j743DN5qNMRX4fTGtQlkGJxHRiCxCDQYczioGxMFjsWgQyjGizjx3eZXP/Z15lvEnYdp8zFGWhd5TJLQIDAQABo4IBejCCAXYwDgYDVR0PAQH/BAQDAgEGMA8GA1UdEwEB/wQFMAMBAf8wHQYDVR0OBBYEFCvQaUeUdgn+9GuNLkCm90dNfwheMB8GA1UdIwQYMBaAFCvQaUeUdgn+9GuNLkCm90dNfwheMIIBEQYDVR0gBIIBCDCCAQQwggEABgkqhkiG92NkBQEwgfIwKgYIKwYBBQUHAgEWHmh0dHBzOi8vd3d3LmFwcGxlLmNvbS9hcHBsZWNhLzCBwwYIKwYBBQUHAgIwgbYagbNSZWxpYW5jZSBvbiB0aGlzIGNlcnRpZmljYXRlIGJ5IGFueSBwYXJ0eSBhc3N1bWVzIGFjY2VwdGFuY2Ugb2YgdGhlIHRoZW4gYXBwbGljYWJsZSBzdGFuZGFyZCB0ZXJtcyBhbmQgY29uZGl0aW9ucyBvZiB1c2UsIGNlcnRpZmljYXRlIHBvbGljeSBhbmQgY2VydGlmaWNhdGlvbiBwcmFjdGljZSBzdGF0ZW1lbnRzLjANBgkqhkiG9w0BAQUFAAOCAQEAXDaZTC14t+2Mm9zzd5vydtJ3ME/BH4WDhRuZPUc38qmbQI4s1LGQEti+9HOb7tJkD8t5TzTYoj75eP9ryAfsfTmDi1Mg0zjEsb+aTwpr/yv8WacFCXwXQFYRHnTTt4sjO0ej1W8k4uvRt3DfD0XhJ8rxbXjt57UXF6jcfiI1yiXV2Q/Wa9SiJCMR96Gsj3OBYMYbWwkvkrL4REjwYDieFfU9JmcgijNq9w2Cz97roy/5U2pbZMBjM3f3OgcsVuvaDyEO2rpzGU+12TZ/wYdV2aeZuTJC+9jVcZ5+oVK3G72TQiQSKscPHbZNnF5jyEuAF1CqitXa5PzQCQc3sHV1ITGCAcswggHHAgEBMIGjMIGWMQswCQYDVQQGEwJVUzETMBEGA1UECgwKQXBwbGUgSW5jLjEsMCoGA1UECwwjQXBwbGUgV29ybGR3aWRlIERldmVsb3BlciBSZWxhdGlvbnMxRDBCBgNVBAMMO0FwcGxlIFdvcmxkd2lkZSBEZXZlbG9wZXIgUmVsYXRpb25zIENlcnRpZmljYXRpb24gQXV0aG9yaXR5AggYWUMhcnSc/DAJBgUrDgMCGgUAMA0GCSqGSIb3DQEBAQUABIIBAKPWWia7JnGXWCkK6p7NSk+fuhl7AjOgOF7tjJDi88J3jXVFfZPVw/yeB3uQmV3a8zKffz7UIs7jFgqNrjAQUxOT7T6XDp20wEWvCSQY+l57cyhP1T+F1kxnbQrCPllyeBl8LHaEEdg3hjOrDzu66z6gM7TDAnLEIq76P9qM/sWUTfcrRziELICkbqOYnN9u8zsXEA5//G+wCFcGdXddQb1FZ8EZbMOr15MOkAd0Fbw/oiUZL5Ktk2HDr3tqkzMLabi5cvBOKz6nD7b6kSuA8MCjYYLz67k6dwgVo0GN8HjShlumRG+nAQnXoShWTgW4fV2PciiUe3cvaDoe5igEU1Q=";
  /// <summary>
  /// Decodes the embedded base64 receipt and runs the full parse, discarding the result. Exceptions
  /// are not caught here, so a parse failure reaches the caller.
  /// </summary>
  public static void DecodeTest()
  {
    byte[] existing = System.Convert.FromBase64String(encodedReceipt);
    ParseReceipt(existing, 0, (uint)existing.Length);
  }
}
