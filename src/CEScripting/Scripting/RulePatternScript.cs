/*
 * Empty subclass of RulePatternScriptBase, named like the other templates.
 */
using CEScriptObjects;

public class RulePatternScript : RulePatternScriptBase
{
}
