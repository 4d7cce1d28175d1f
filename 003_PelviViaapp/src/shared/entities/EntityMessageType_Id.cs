/*
 * Message kinds numbered from 1, so an unset value of 0 matches no member.
 */
using System.ComponentModel.DataAnnotations;

namespace PelviVia.app.shared.entities;

public enum EntityMessageType_Id
{
    TEXT = 1,
    IMAGE = 2,
    VIDEO = 3,
    AUDIO = 4,
    DOCUMENT = 5,
    LOCATION = 6,
    CONTACT = 7,
}
