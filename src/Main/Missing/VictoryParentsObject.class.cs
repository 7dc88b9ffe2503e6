/// <summary>
/// Plain record that pairs a parent grid position and object with a kid position and object. It
/// also holds an optional kid destination, which stays -1 when not given. The constructor leaves
/// was_added and both object references unset.
/// </summary>
public class VictoryParentsObject {
    public int parent_x;
    public int parent_y;
    public int kid_x;
    public int kid_y;
    public int kid_dest_x = -1;
    public int kid_dest_y = -1;
    public bool is_victory_parent;
    public bool was_added;
    public DORLERIO_GameObject parent_object;
    public DORLERIO_GameObject kid_object;
    public VictoryParentsObject(int _p_x, int _p_y, int _kid_x, int _kid_y, bool _vict=false, int _kid_dest_x=-1, int _kid_dest_y=-1) {
        parent_x = _p_x;
        parent_y = _p_y;
        kid_x = _kid_x;
        kid_y = _kid_y;
        is_victory_parent = _vict;
        kid_dest_x = _kid_dest_x;
        kid_dest_y = _kid_dest_y;
    }
}
