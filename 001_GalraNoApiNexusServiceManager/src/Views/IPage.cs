/*
 * Contract for a wizard page: a read-only list of its buttons and a settable DataContext for
 * binding.
 */
using System.Collections.Generic;
using GalraNo.Api.Nexus.ServiceManager.Controls;

namespace GalraNo.Api.Nexus.ServiceManager.Views
{
    public interface IPage
    {
        List<PageButton> Buttons { get; }
        object DataContext { get; set; }
    }
}
