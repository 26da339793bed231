/*
 * Empty subclass of ValidationRuleScriptBase, named like the other templates.
 */
using CEScriptObjects;

public class ValidationRuleScript : ValidationRuleScriptBase
{
}
