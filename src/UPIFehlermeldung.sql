-- Refusal texts of the person-identification service, by refusal code, service method and language.
CREATE TABLE UPIFehlermeldung (
    Code INTEGER NOT NULL,
    ServiceMethode TEXT NOT NULL,
    SpracheId INTEGER NOT NULL,
    Meldung TEXT NOT NULL,
    PRIMARY KEY (Code, ServiceMethode, SpracheId)
);
