/// <summary>
/// A ship system for command modules, adding nothing to its generic base.
/// </summary>
public class CommandSystem : ShipSystem<CommandModule> {
}
