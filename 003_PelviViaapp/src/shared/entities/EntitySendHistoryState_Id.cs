/*
 * History entry states from 1 to 5, with the same names and numbers as EntitySendState_Id.
 */
using System.ComponentModel.DataAnnotations;

namespace PelviVia.app.shared.entities;

public enum EntitySendHistoryState_Id
{
    PENDING = 1,
    INPROCESS = 2,
    SUCCESS = 3,
    ERROR = 4,
    CANCELLED = 5
}
