/*
 * Manages SLA records and converts each to a DTO that carries its calendar when one is set. New
 * SLAs are numbered after the highest existing sequence, and SLA lists are turned into selectable
 * list items.
 */
using System.Collections.Generic;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity.SLA;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Contracts.Caching;
using System.Linq;
using Solvalix.Gemini.Models;

namespace Solvalix.Gemini.Infrastructure.Managers
{
    public class SLAManager : BaseManager<SLAData, SlaDataDto, ISLAs, ISLACache>
    {
        public SLAManager(BaseManager manager)
            : this(manager.Cache, manager.UserContext, manager.GeminiContext)
        {
        }

        public SLAManager(ICacheContainer cache, UserContext userContext, IGeminiContext geminiContext)
            : base(cache, userContext, geminiContext, geminiContext.SLAs, cache.SLA)
        {
        }

        protected override SlaDataDto ConvertInternal(SLAData entity)
        {
            var dto =  new SlaDataDto(entity);
            if (entity.CalendarId != null)
            {
                // A new CalendarManager sharing this manager's cache and contexts fetches the
                // calendar, already converted to a DTO.
                dto.CalendarDto = new CalendarManager(Cache, UserContext, GeminiContext).Get(entity.CalendarId.GetValueOrDefault());
            }            
            return dto;
        }
		
        public override SlaDataDto Create(SLAData entity)
        {
            // A sequence of 0 becomes the highest sequence among all SLAs plus one. With no SLAs
            // it stays 0.
            if (entity.Sequence == 0)
            {
                var dto = GetAll();

                if (dto.Count > 0)
                {
                    entity.Sequence = dto.Max(s => s.Entity.Sequence) + 1;
                }
            }

            return base.Create(entity);
        }

        public List<ListItem> ToListItem(List<SLAData> list, List<int> selected, bool addNone = true)
        {
            var data = new List<ListItem>(list.Count);
            // Sorts the caller's list in place by name, so the caller's list keeps the new order
            // as well.
            list.Sort((x, y) => x.Name.CompareTo(y.Name));
            list.ForEach((p) =>
            {
                data.Add(new ListItem
                {
                    ItemId = p.Id.ToString(),
                    ItemText = p.Name,
                    ItemLabel = p.Description,
                    IsSelected = selected.Contains(p.Id)
                });
            });

            if (addNone)
            {
                // The None item goes first with id "0", and it is marked selected when selected
                // contains 0.
                data.Insert(0, new ListItem { ItemId = "0", ItemText = GetResource(ResourceKeys.None), ItemLabel = GetResource(ResourceKeys.None), IsSelected = selected.Contains(0) });
            }
            return data;
        }
    }
}
