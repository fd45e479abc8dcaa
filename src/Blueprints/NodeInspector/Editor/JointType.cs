/*
 * Lists joint kinds for the node inspector: Nan, then one-to-one, one-to-many, many-to-one,
 * many-to-many and one-way, each for the in or out side.
 */
using UnityEngine;

namespace NodeInspector.Editor 
{
    public enum JointType {
        Nan,
        OneToOne_IN,
        OneToMany_IN, 
        ManyToOne_IN,
        OneToOne_OUT,
        OneToMany_OUT, 
        ManyToOne_Out,
        ManyToMany_IN,
        ManyToMany_OUT,
        OneWay_OUT,
        OneWay_IN
    }

}
