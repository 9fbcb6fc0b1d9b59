/// <summary>
/// Gives every instance a GUID drawn when it is built and compares instances by that GUID, so
/// equality, hashing and the == and != operators agree; one static shared instance is created with
/// the class, and IsSharedInstance tests against it.
/// </summary>
public sealed class UniqueId : System.IEquatable<UniqueId> {
    private readonly System.Guid id = System.Guid.NewGuid();

    public UniqueId() {
    }

    private static readonly UniqueId instance = new UniqueId();

    public System.Guid GetId() {
        return id;
    }

    public bool Equals(UniqueId other) {
        if ((object)other == null) {
            return false;
        }
        if ((object)this == (object)other) {
            return true;
        }
        // Each id comes from Guid.NewGuid, so separately built instances differ in practice.
        return GetId().Equals(other.GetId());
    }

    public override bool Equals(object other) {
        if (other == null) {
            return false;
        }
        if ((object)this == other) {
            return true;
        }
        if (other.GetType() != GetType()) {
            return false;
        }
        return Equals((UniqueId)other);
    }

    public override int GetHashCode() {
        return GetId().GetHashCode();
    }

    public static bool operator ==(UniqueId left, UniqueId right) {
        // object.Equals returns true for two nulls and false for one null before calling
        // Equals(object).
        return object.Equals((object)left, (object)right);
    }

    public static bool operator !=(UniqueId left, UniqueId right) {
        return !object.Equals((object)left, (object)right);
    }

    public bool IsSharedInstance() {
        return this == Instance;
    }

    public static UniqueId Instance {
        get {
            return instance;
        }
    }
}
