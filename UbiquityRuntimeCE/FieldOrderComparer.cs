internal sealed class FieldOrderComparer : System.Collections.Generic.IComparer<System.Reflection.FieldInfo> {

    public int Compare(System.Reflection.FieldInfo x, System.Reflection.FieldInfo y) {
int orderX=( x.GetCustomAttributes(typeof(FieldOrderAttribute), true)[0] as FieldOrderAttribute).GetOrder();
int orderY=( y.GetCustomAttributes(typeof(FieldOrderAttribute), true)[0] as FieldOrderAttribute).GetOrder();
return orderX.CompareTo(orderY);
    }
}
