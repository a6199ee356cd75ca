/*
 * Empty subclass of XCarInput that adds no members of its own.
 */
using UnityEngine;

public class XAICarInput: XCarInput
{
}
