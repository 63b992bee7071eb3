/*
 * Walks a DER-encoded ASN.1 byte array with a single cursor, pos, and turns it into plain .NET
 * values. Integers become an int or big-endian bytes, bit strings and object identifiers become
 * raw bytes, UTF8 and IA5 strings become strings, and SEQUENCE or SET become object arrays built
 * by recursion. ReadTag decodes each identifier and length header through ASN1_get_object and
 * leaves the content length in the shared length field, which the typed readers then use to copy
 * or skip content. StartSequence and FinishSequence must be called in matching pairs: they save
 * and restore the end and maxLength bounds on two parallel stacks, so Remaining measures only the
 * current container.
 */
using System.Collections.Generic;
using System.Text;
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Renratix.Util {
public class ASN1Reader {
    public const int V_ASN1_INTEGER          = 2;
    public const int V_ASN1_BIT_STRING       = 3;
    public const int V_ASN1_OCTET_STRING     = 4;
    public const int V_ASN1_NULL             = 5;
    public const int V_ASN1_OBJECT_IDENTIFIER= 6;
    public const int V_ASN1_UTF8STRING       = 12;
    public const int V_ASN1_SEQUENCE         = 16;
    public const int V_ASN1_SET              = 17;
    public const int V_ASN1_IA5STRING        = 22;

    /// <summary>
    /// Masks over the identifier octet: bit 0x20 marks a constructed encoding, the top two bits
    /// hold the class, and a low five-bit value of 31 announces a multi-byte tag number.
    /// </summary>
    private const int V_ASN1_CONSTRUCTED     = 32;
    private const int V_ASN1_PRIVATE         = 192;
    private const int V_ASN1_PRIMITIVE_TAG   = 31;
    
    private byte[] myData;
    private int pos;
    private int maxLength;
    /// <summary>
    /// Absolute offset just past the current container's content; Remaining is end minus pos.
    /// </summary>
    private int end;
    private List<int> prevLengths, prevEnds;
    /// <summary>
    /// Content length from the most recently decoded header; every ReadTag call overwrites it and
    /// callers read it right after.
    /// </summary>
    private int length;
    
    public ASN1Reader(byte[] data) {
        myData = data;
        maxLength = myData.Length;
        end = maxLength;
        prevLengths = new List<int>();
        prevEnds = new List<int>();
    }

    public static object ReadFully(byte[] data) {
        ASN1Reader reader = new ASN1Reader (data);
        int discarded;
        return reader.ReadElement (out discarded);
    }
    
    private object ReadElement(out int tag) {
        int savedPos = pos;
        
        tag = ReadTag ();
        // Only peeks at the header to pick a reader, then rewinds so that reader decodes the
        // header again; length stays set from the peek, which the INTEGER branch relies on.
        pos = savedPos;
        
        switch (tag) {
        case V_ASN1_INTEGER:
            // Contents of up to four bytes fit in an int; longer contents come back as raw
            // big-endian bytes.
            if (length <= 4)
                return ReadInteger ();
            else
                return ReadIntegerBytes ();
        case V_ASN1_BIT_STRING:
            return ReadBitString ();
        case V_ASN1_SEQUENCE:
        case V_ASN1_SET:
        {
            StartSequence ();
        
            List<object> result = new List<object> ();
            // Each pass consumes one child until the cursor reaches this container's end; nested
            // containers push and pop their own bounds during the recursion.
            while (Remaining > 0) {
                int elementTag;
                object element = ReadElement (out elementTag);
                result.Add (element);
            }
            
            FinishSequence ();
            return result.ToArray ();
        }
        case V_ASN1_OBJECT_IDENTIFIER:
        {
            // Object identifiers are returned as undecoded content bytes; StartSequence is used
            // here only to bound the content and skip past it.
            StartSequence ();
            byte[] result = GetSequenceData ();
            FinishSequence ();
            return result;
        }
        case V_ASN1_NULL:
        {
            ReadTag ();
            return null;
        }
        case V_ASN1_UTF8STRING:
        {
            string str = ReadUTF8String ();
            // ReadString leaves pos at the start of the content, so the caller must advance past
            // it.
            pos += length;
            return str;
        }
        case V_ASN1_IA5STRING:
        {
            string str = ReadIA5String ();
            pos += length;
            return str;
        }
        default:
            // Unhandled types are skipped by their length and appear as null in the result.
            ReadTag ();
            pos += length;
            return null;
        }
    }

    public int ReadTag() {
        int tag, clazz;
        // The return value carrying the constructed and indefinite-length flags is dropped; only
        // tag and length are kept.
        ASN1_get_object (myData, ref pos, out length, out tag, out clazz, maxLength);
        return tag;
    }

    public int ReadInteger() {
        int result = 0;
        int tag = ReadTag ();
        if (tag == V_ASN1_INTEGER) {
            // Big-endian accumulation: content bytes 01 00 give (1 << 8) + 0 = 256. On a
            // non-INTEGER tag only the header is consumed and 0 is returned.
            for (int i = 0; i < length; i++) {
                result = (result << 8) + myData[pos++];
            }
        }
        return result;
    }

    public byte[] ReadBitString() {
        byte[] result = null;
        int tag = ReadTag ();
        if (tag == V_ASN1_BIT_STRING) {
            // The first content byte of a BIT STRING counts unused trailing bits and is skipped,
            // so content 00 AB CD yields {AB, CD}.
            result = new byte[length - 1];
            Array.Copy (myData, pos + 1, result, 0, length - 1);
        }
        pos += length;
        return result;
    }
    
    public byte[] ReadIntegerBytes() {
        byte[] result = null;
        int tag = ReadTag ();
        if (tag == V_ASN1_INTEGER) {
            result = new byte[length];
            Array.Copy (myData, pos, result, 0, length);
        }
        pos += length;
        return result;
    }

    public int StartSequence() {
        int tag = ReadTag ();
        prevLengths.Add (maxLength);
        prevEnds.Add (end);
        // pos now sits on the first content byte, so end becomes one past the container's last
        // byte and maxLength caps header parsing inside it.
        maxLength = length;
        end = pos + length;
        return tag;
    }
    public void FinishSequence() {
        // Jumps to the saved end even if not every child was read, then restores the enclosing
        // bounds in reverse order of StartSequence.
        pos = end;
        maxLength = CollectionUtil.Pop(prevLengths);
        end = CollectionUtil.Pop(prevEnds);
    }

    public byte[] GetSequenceData() {
        // Copies from the cursor to the container end without moving pos.
        byte[] result = new byte[Remaining];
        Array.Copy (myData, pos, result, 0, result.Length);
        return result;
    }

    public string ReadString(int expectedTag, Encoding encoding) {
        int tag = ReadTag ();
        if (tag == expectedTag) {
            string str = encoding.GetString (myData, pos, length);
            return str;
        }
        return null;
    }
    
    public string ReadUTF8String() {
        return ReadString (V_ASN1_UTF8STRING, Encoding.UTF8);
    }
    
    public string ReadIA5String() {
        return ReadString (V_ASN1_IA5STRING, Encoding.ASCII);
    }

    public long Remaining {
        get {
            return end - pos;
        }
    }
    
    static int ASN1_get_object(byte[] pp, ref int ppos, out int length,
                               out int tag, out int clazz, long max) {
        int p = ppos;
        length = 0;
        tag = 0;
        clazz = 0;

        // 0x80 signals failure; ppos is only written on success, so the cursor does not move.
        if (max == 0)
            return 0x80;

        // Example: identifier byte 0x30 gives ret 0x20 (constructed), class 0 and tag 16, a
        // SEQUENCE.
        int ret = (pp[p] & V_ASN1_CONSTRUCTED);
        clazz = (pp[p] & V_ASN1_PRIVATE);

        int ctag = (pp[p] & V_ASN1_PRIMITIVE_TAG);
        // High-tag-number form: the following bytes carry 7 bits each, most significant first,
        // with 0x80 set on all but the last; 1F 81 01 yields (1 << 7) | 1 = 129.
        if (ctag == V_ASN1_PRIMITIVE_TAG)
        {
            p++;
            max--;
            if (max == 0)
                return 0x80;
            long tmpLong = 0;
            while ((pp[p] & 0x80) != 0)
            {
                tmpLong <<= 7;
                tmpLong |= (pp[p++] & 0x7f);
                if (--max == 0)
                    return 0x80;
            }
            tmpLong <<= 7;
            tmpLong |= pp[p++] & 0x7f;
            tag = (int)tmpLong;
        }
        else
        {
            tag = ctag;
            p++;
            if ((max -= 1) == 0)
                return 0x80;
        }

        int i;
        if (!asn1_get_length(pp, ref p, out i, out length, (int)max))
        {
            return 0x80;
        }
        ppos = p;
        // Combines the constructed bit 0x20 with 1 for an indefinite length.
        return ret | i;
    }

    static bool asn1_get_length(byte[] pp, ref int ppos, out int inf, out int rl, int max) {
        int p = ppos;
        int ret = 0;
        
        rl = 0;
        inf = 0;
        if (max-- < 1) {
            return false;
        }
        // A lone 0x80 length byte means indefinite length, and the length reported is 0.
        if (pp[p] == 0x80)
        {
            inf = 1;
            ret = 0;
            p++;
        }
        else
        {
            inf = 0;
            // Short form has the high bit clear and the byte is the length (0x05 is 5); long form
            // uses the low seven bits as the count of big-endian length bytes that follow, so 82
            // 01 00 gives 256.
            int i = pp[p] & 0x7F;
            if ((pp[p++] & 0x80) != 0)
            {
                if (max-- == 0)
                    return false;
                while (i-- > 0)
                {
                    ret <<= 8;
                    ret |= pp[p++];
                    if (max-- == 0)
                        return false;
                }
            }
            else
            {
                ret = i;
            }
        }
        ppos = p;
        rl = ret;
        return true;
    }
}
}
