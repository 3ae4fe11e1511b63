/*
 * Lets a component attach its handlers to the IEventService it is given.
 */
namespace SelteRo.Common2.Services.Events
{
    public interface IEventRegistrar
    {
        void Register(IEventService eventService);
    }
}
