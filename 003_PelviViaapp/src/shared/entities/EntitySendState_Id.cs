/*
 * Send states from 1 to 5; an unset value of 0 matches no member.
 */
using System.ComponentModel.DataAnnotations;

namespace PelviVia.app.shared.entities;

public enum EntitySendState_Id
{
    PENDING = 1,
    INPROCESS = 2,
    SUCCESS = 3,
    ERROR = 4,
    CANCELLED = 5
}
