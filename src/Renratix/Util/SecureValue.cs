using System;
using System.Runtime.Serialization;

namespace Renratix.Util
{
  [Serializable()]
  public struct SecureValue : ISerializable, IEquatable<SecureValue>
  {
    // A fairly basic XOR/offset/rotate obfuscation technique. Nothing special here.
    // The value is stored twice, encoded two different ways, and checked on read.
    private readonly UInt32 encodedValue1;
    /// <summary>
    /// A second copy, encoded another way. The int conversion decodes both copies and throws if
    /// they differ, so changing only one field is caught.
    /// </summary>
    private readonly UInt32 encodedValue2;

    private const UInt32 OffsetFrom = 12986697u;
    private const UInt32 XorWith = 2720832070u;
    private const UInt32 XorWith2 = 781539049u;

    // Create
    public SecureValue(int unencodedValue)
    {
      // The unsigned subtraction wraps around; decoding subtracts from OffsetFrom again, which
      // undoes it modulo 2^32.
      encodedValue1 = (UInt32)(OffsetFrom - (unencodedValue ^ unchecked((int)XorWith)));
      UInt32 input = (UInt32)unencodedValue ^ XorWith2;
      // The shift counts 14 and 18 must match the rotate right in the int conversion, or no value
      // will decode.
      encodedValue2 = (input << 14) | (input >> (32 - 14)); // rotate left 14
    }

    // Extract
    public SecureValue(SerializationInfo info, StreamingContext context)
    {
      // The stream holds only the plain int under "v", and it is encoded again here through the
      // implicit conversion.
      SecureValue value = (SecureValue)(int)info.GetValue("v", typeof(int));
      encodedValue1 = value.encodedValue1;
      encodedValue2 = value.encodedValue2;
    }

    // Extract value
    public static implicit operator int(SecureValue value)
    {
      int decodedValue = (int)(OffsetFrom - value.encodedValue1) ^ unchecked((int)XorWith);
      int decodedValue2 = (int)(value.encodedValue2 << (32 - 14) | (value.encodedValue2 >> 14)) ^ unchecked((int)XorWith2); // rotate right 14
      if (decodedValue != decodedValue2)
      {
        throw new InvalidOperationException("Memory value is corrupt");
      }
      return decodedValue;
    }

    // Implicit conversion from int (so xp, bytes, etc can be SecureValues)
    public static implicit operator SecureValue(int unencodedValue)
    {
      return new SecureValue(unencodedValue);
    }

    // Extract, serializable
    public void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      // The cast throws InvalidOperationException on corrupt data, so a corrupt value cannot be
      // serialized.
      info.AddValue("v", (int)this, typeof(int));
    }

    // Returns "<corrupt>" instead of throwing, if invalid.
    public override string ToString()
    {
      try
      {
        return ((int)this).ToString();
      }
      catch (InvalidOperationException)
      {
        return "<corrupt>";
      }
    }

    // Check if the data value has been corrupted
    public bool Validate()
    {
      try
      {
        int ignored = (int)this;
        return true;
      }
      catch (InvalidOperationException)
      {
        return false;
      }
    }

    // Check if the data value has a non zero value (i.e. has something interesting stored)
    public bool HasNontrivialData()
    {
      try
      {
        return ((int)this != 0);
      }
      catch (InvalidOperationException)
      {
        return false;
      }
    }

    // Check if the data value differs from the given value
    public bool HasNontrivialData(object trivialValue)
    {
      int ourValue;
      try
      {
        ourValue = (int)this;
      }
      catch (InvalidOperationException)
      {
        return false;
      }
      // A corrupt SecureValue or an object that can't be converted counts as 0 here, so any
      // nonzero stored value still reports as nontrivial.
      int trivial = 0;
      if (trivialValue is SecureValue)
      {
        try
        {
          trivial = (int)(SecureValue)trivialValue;
        }
        catch (InvalidOperationException)
        {
        }
      }
      else
      {
        try
        {
          trivial = (int)Convert.ChangeType(trivialValue, typeof(int));
        }
        catch (Exception)
        {
        }
      }
      return ourValue != trivial;
    }

    // IEquatable implementation
    bool IEquatable<SecureValue>.Equals(SecureValue other)
    {
      try
      {
        // If either side is corrupt the result is false instead of an exception.
        return ((int)this == (int)other);
      }
      catch (InvalidOperationException)
      {
        return false;
      }
    }
  }
}
