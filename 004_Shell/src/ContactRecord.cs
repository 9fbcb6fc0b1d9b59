using System.Runtime;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

/// <summary>
/// A record that contains contact and address details.
/// </summary>
public sealed class ContactRecord : IEquatable<ContactRecord>
{
    /// <summary>
    /// All seven fields take part in Equals and GetHashCode, and every one has a public setter.
    /// Changing any of them while the record is a key in a dictionary or set leaves it filed under
    /// its old hash. No member rejects a null string.
    /// </summary>
    private string title;
    private string givenName;
    private string familyName;
    private string street;
    private string city;
    private string postalCode;
    private Guid identifier;


    /// <summary>
    /// Gets a new instance of this class.
    /// </summary>
    /// <param name="title">The title.</param>
    /// <param name="givenName">The given name.</param>
    /// <param name="familyName">The family name.</param>
    /// <param name="street">The street.</param>
    /// <param name="city">The city.</param>
    /// <param name="postalCode">The postal code.</param>
    /// <param name="identifier">The identifier.</param>
    public ContactRecord(string title, string givenName, string familyName, string street, string city, string postalCode, Guid identifier)
    {
        // No argument is checked. Nulls are stored as given and later compare equal only to other
        // nulls.
        this.title = title;
        this.givenName = givenName;
        this.familyName = familyName;
        this.street = street;
        this.city = city;
        this.postalCode = postalCode;
        this.identifier = identifier;
    }



    /// <summary>
    /// Initializes this instance based on another instance.
    /// </summary>
    /// <param name="other">The record to initialize from.</param>
    protected ContactRecord(ContactRecord other)
    {
        // Strings are immutable, so sharing them is enough. A later setter call on either record
        // replaces only that record's own field.
        this.title = other.title;
        this.givenName = other.givenName;
        this.familyName = other.familyName;
        this.street = other.street;
        this.city = other.city;
        this.postalCode = other.postalCode;
        this.identifier = other.identifier;
    }


    /// <summary>
    /// Gets the <see cref="Type"/> of this record, i.e., <see cref="ContactRecord"/>.
    /// </summary>
    /// <returns>The type of this record.</returns>
    protected Type GetRuntimeType()
    {
        // The value is fixed, and it serves as the first equality test and the first hash input.
        return typeof(ContactRecord);
    }


    /// <summary>
    /// Gets the title.
    /// </summary>
    public string GetTitle()
    {
        return title;
    }

    /// <summary>
    /// Sets the title.
    /// </summary>
    public void SetTitle(string title)
    {
        this.title = title;
    }

    /// <summary>
    /// Gets the given name.
    /// </summary>
    public string GetGivenName()
    {
        return givenName;
    }

    /// <summary>
    /// Sets the given name.
    /// </summary>
    public void SetGivenName(string givenName)
    {
        this.givenName = givenName;
    }

    /// <summary>
    /// Gets the family name.
    /// </summary>
    public string GetFamilyName()
    {
        return familyName;
    }

    /// <summary>
    /// Sets the family name.
    /// </summary>
    public void SetFamilyName(string familyName)
    {
        this.familyName = familyName;
    }

    /// <summary>
    /// Gets the street.
    /// </summary>
    public string GetStreet()
    {
        return street;
    }

    /// <summary>
    /// Sets the street.
    /// </summary>
    public void SetStreet(string street)
    {
        this.street = street;
    }

    /// <summary>
    /// Gets the city.
    /// </summary>
    public string GetCity()
    {
        return city;
    }

    /// <summary>
    /// Sets the city.
    /// </summary>
    public void SetCity(string city)
    {
        this.city = city;
    }

    /// <summary>
    /// Gets the postal code.
    /// </summary>
    public string GetPostalCode()
    {
        return postalCode;
    }

    /// <summary>
    /// Sets the postal code.
    /// </summary>
    public void SetPostalCode(string postalCode)
    {
        this.postalCode = postalCode;
    }

    /// <summary>
    /// Gets the identifier.
    /// </summary>
    public Guid GetIdentifier()
    {
        return identifier;
    }

    /// <summary>
    /// Sets the identifier.
    /// </summary>
    public void SetIdentifier(Guid identifier)
    {
        this.identifier = identifier;
    }



    /// <summary>
    /// Returns a string that represents this instance.
    /// </summary>
    /// <returns>A representation of this instance as a string.</returns>
    public override string ToString()
    {
        StringBuilder result = new StringBuilder(StringTable.Lookup(-274428273));
        result.Append(StringTable.Lookup(-274346812));

        // AppendFields here always returns true, so a space is always written before the closing
        // brace.
        if (AppendFields(result))
            result.Append(' ');

        result.Append('}');
        return result.ToString();
    }

    /// <summary>
    /// Adds details about the members of this instance to the specified string builder.
    /// </summary>
    /// <param name="stringBuilder">The <see cref="StringBuilder"/> that this instance should print its details to.</param>
    /// <returns>True if details have been appended to the specified string builder.</returns>
    protected bool AppendFields(StringBuilder stringBuilder)
    {
        // This throws InsufficientExecutionStackException when little stack remains, instead of
        // letting deeply nested formatting end the process with a stack overflow.
        System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();


        // Append details about members of this class
        stringBuilder.Append(StringTable.Lookup(-274428246));
        // StringBuilder.Append with a null string appends nothing, so a null field leaves only its
        // label in the text.
        stringBuilder.Append(this.GetTitle());

        stringBuilder.Append(StringTable.Lookup(-274428217));
        stringBuilder.Append(this.GetGivenName());

        stringBuilder.Append(StringTable.Lookup(-274428192));
        stringBuilder.Append(this.GetFamilyName());

        stringBuilder.Append(StringTable.Lookup(-274429666));
        stringBuilder.Append(this.GetStreet());

        stringBuilder.Append(StringTable.Lookup(-274429639));
        stringBuilder.Append(this.GetCity());

        stringBuilder.Append(StringTable.Lookup(-274429612));
        stringBuilder.Append(this.GetPostalCode());

        stringBuilder.Append(StringTable.Lookup(-274429578));
        // Guid.ToString() uses its default format of 32 hex digits in hyphenated groups.
        stringBuilder.Append(this.GetIdentifier().ToString());

        // Returning true tells ToString that text was written, so ToString adds its space before
        // the brace.
        return true;
    }


    /// <summary>
    /// Determines whether two specified instances of <see cref="ContactRecord"/> are not considered equal.
    /// </summary>
    /// <param name="left">The first instance of <see cref="ContactRecord"/> to compare.</param>
    /// <param name="right">The second instance of <see cref="ContactRecord"/> to compare.</param>
    /// <returns>True if the specified instances are not considered equal, otherwise false.</returns>
    public static bool operator !=(ContactRecord left, ContactRecord right)
    {
        // Defined through == so that the two operators can never disagree.
        return (left == right) == false;
    }



    /// <summary>
    /// Determines whether two specified instances of <see cref="ContactRecord"/> are considered equal.
    /// </summary>
    /// <param name="left">The first instance of <see cref="ContactRecord"/> to compare.</param>
    /// <param name="right">The second instance of <see cref="ContactRecord"/> to compare.</param>
    /// <returns>True if the specified instances are considered equal, otherwise false.</returns>
    public static bool operator ==(ContactRecord left, ContactRecord right)
    {
        // ReferenceEquals and `is null` avoid recursing into this operator. Two nulls are equal
        // here, and one null is not equal to anything else.
        if (object.ReferenceEquals(left, right)) return true;
        if ((left is null) || (right is null)) return false;

        return left.Equals(right);
    }


    /// <summary>
    /// Gets the hash code of this instance.
    /// </summary>
    /// <returns>The hash code of this instance.</returns>
    public override int GetHashCode()
    {
        int hash;

        unchecked
        {
            // The hash mixes exactly the values Equals compares, in a fixed order, so equal
            // records always hash alike. A field added to Equals must also be added here.
            hash = EqualityComparer<Type>.Default.GetHashCode(GetRuntimeType());

            // EqualityComparer<string>.Default hashes null as 0. Example: with a type hash of 0, a
            // null title and a given-name hash of 3, the running hash is 0 after the title and 3
            // after the given name. Multiplication wraps silently inside unchecked.
            hash = (hash * -1521134295) + EqualityComparer<string>.Default.GetHashCode(this.title);

            hash = (hash * -1521134295) + EqualityComparer<string>.Default.GetHashCode(this.givenName);

            hash = (hash * -1521134295) + EqualityComparer<string>.Default.GetHashCode(this.familyName);

            hash = (hash * -1521134295) + EqualityComparer<string>.Default.GetHashCode(this.street);

            hash = (hash * -1521134295) + EqualityComparer<string>.Default.GetHashCode(this.city);

            hash = (hash * -1521134295) + EqualityComparer<string>.Default.GetHashCode(this.postalCode);

            hash = (hash * -1521134295) + EqualityComparer<Guid>.Default.GetHashCode(this.identifier);
        }

        return hash;
    }



    /// <summary>
    /// Determines whether this <see cref="ContactRecord"/> instance and a specified object, which must also be a <see cref="ContactRecord"/> object, have the same value.
    /// </summary>
    /// <param name="other">The <see cref="Object"/> to compare with this instance.</param>
    /// <returns>True if the specified <see cref="Object"/> is the same type and value as this instance; otherwise false.</returns>
    public override bool Equals(object other)
    {
        // `as` yields null for any object that is not a ContactRecord, and the typed overload
        // turns that null into false.
        return Equals(other as ContactRecord);
    }



    /// <summary>
    /// Determines whether this <see cref="ContactRecord"/> instance and a specified <see cref="ContactRecord"/> object have the same value.
    /// </summary>
    /// <param name="other">The <see cref="ContactRecord"/> to compare with this instance.</param>
    /// <returns>True if the specified <see cref="ContactRecord"/> is the same type and value as this instance; otherwise false.</returns>
    public bool Equals(ContactRecord other)
    {
        if (object.ReferenceEquals(this, other)) return true;
        if (other is null) return false;

        // String comparison is ordinal and case-sensitive, so names differing only in letter case
        // are different records. The type test runs first, and the && chain stops at the first
        // field that differs.
        return this.GetRuntimeType() == other.GetRuntimeType() &&
            EqualityComparer<string>.Default.Equals(this.title, other.title) &&
            EqualityComparer<string>.Default.Equals(this.givenName, other.givenName) &&
            EqualityComparer<string>.Default.Equals(this.familyName, other.familyName) &&
            EqualityComparer<string>.Default.Equals(this.street, other.street) &&
            EqualityComparer<string>.Default.Equals(this.city, other.city) &&
            EqualityComparer<string>.Default.Equals(this.postalCode, other.postalCode) &&
            EqualityComparer<Guid>.Default.Equals(this.identifier, other.identifier);
    }



    /// <summary>
    /// Creates a copy of this instance.
    /// </summary>
    /// <returns>A <see cref="ContactRecord"/> that is a copy of this instance.</returns>
    public ContactRecord CreateCopy()
    {
        // This uses the copy constructor, so a field added later must be copied there too or the
        // copy will lose it.
        return new ContactRecord(this);
    }



    /// <summary>
    /// Deconstructs this instance into its component values.
    /// </summary>
    /// <param name="title">Outputs the title of this instance.</param>
    /// <param name="givenName">Outputs the given name of this instance.</param>
    /// <param name="familyName">Outputs the family name of this instance.</param>
    /// <param name="street">Outputs the street of this instance.</param>
    /// <param name="city">Outputs the city of this instance.</param>
    /// <param name="postalCode">Outputs the postal code of this instance.</param>
    /// <param name="identifier">Outputs the identifier of this instance.</param>
    public void GetValues(out string title, out string givenName, out string familyName, out string street, out string city, out string postalCode, out Guid identifier)
    {
        // The method is not named Deconstruct, so tuple deconstruction syntax does not bind to it
        // and it must be called directly.
        title = this.GetTitle();
        givenName = this.GetGivenName();
        familyName = this.GetFamilyName();
        street = this.GetStreet();
        city = this.GetCity();
        postalCode = this.GetPostalCode();
        identifier = this.GetIdentifier();
    }
}
