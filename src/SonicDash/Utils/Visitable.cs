namespace SonicDash.Utils
{
/// <summary>
/// An element a Visitor can be handed to; Accept calls visitor.Visit(this) so the handler
/// registered for the element's own type runs.
/// </summary>
public interface Visitable
{
	void Accept(Visitor visitor);
}
}
