/// <summary>
/// Holds a vehicle id with fire and distance counts and converts them to and from a three-element
/// list in id, fires, distance order. The list constructor unboxes each element as long, so other
/// boxed numeric types fail the cast.
/// </summary>
public class LocalVehicle {
    public int _id;
    public int _fires;
    public int _distance;  

    public LocalVehicle( int id, int fires, int distance ) {
        _id = id;
        _fires = fires;
        _distance = distance;
    }

    public LocalVehicle( System.Collections.IList lst ) {
        _id = (int)(long)lst[0];
        _fires = (int)(long)lst[1];
        _distance = (int)(long)lst[2];
    }

    public System.Collections.IList Serialize() {
        return new System.Collections.Generic.List<int> () { _id, _fires, _distance };
    }
}
