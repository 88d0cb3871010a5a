/*
 * ReallyChecking subclasses the empty JustChecking, setting a private string on construction.
 */
using UnityEngine;

public class JustChecking : SerializableNoMonoBehaviour
{
}

public class ReallyChecking : JustChecking
{
    private string myName;
    public ReallyChecking()
    {
        myName = "Hello";
    }
}
